// Stand-in for DevExpress namespaces that the program names in using directives but takes
// nothing from. They are empty so that those directives compile.
namespace DevExpress.XtraEditors.Controls { }
namespace DevExpress.XtraGrid.Views.Base { }
namespace DevExpress.XtraSplashScreen { }
namespace DevExpress.Skins { }
