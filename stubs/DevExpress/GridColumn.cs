// Stand-in for the DevExpress GridColumn: a grid column, known by the field it shows.
namespace DevExpress.XtraGrid.Columns
{
    public class GridColumn
    {
        public string FieldName { get; set; }
    }
}
