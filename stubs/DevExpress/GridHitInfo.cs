// Stand-in for the DevExpress GridHitInfo: what a mouse click in the grid hit.
namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
    public class GridHitInfo
    {
        public bool InRowCell { get; set; }
    }
}
