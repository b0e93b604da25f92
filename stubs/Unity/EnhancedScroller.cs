// Stand-in for the EnhancedScroller package: the delegate, the cell view and a scroller that
// builds one new cell per data index under its own object (no recycling, no scrolling).
using System.Collections.Generic;
using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
    public interface IEnhancedScrollerDelegate
    {
        int GetNumberOfCells(EnhancedScroller scroller);

        float GetCellViewSize(EnhancedScroller scroller, int dataIndex);

        EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex);
    }

    public class EnhancedScrollerCellView : MonoBehaviour
    {
    }

    public class EnhancedScroller : MonoBehaviour
    {
        readonly List<EnhancedScrollerCellView> cells = new List<EnhancedScrollerCellView>();

        public IEnhancedScrollerDelegate Delegate { get; set; }

        public EnhancedScrollerCellView GetCellView(EnhancedScrollerCellView cellPrefab)
        {
            return (EnhancedScrollerCellView)Engine.Copy(cellPrefab.gameObject).components.Find(c => c.GetType() == cellPrefab.GetType());
        }

        /// <summary>Destroys the cells it holds, then asks the delegate for a cell per data index.</summary>
        public void ReloadData()
        {
            foreach (EnhancedScrollerCellView cell in cells)
                Destroy(cell.gameObject);
            cells.Clear();
            int count = Delegate == null ? 0 : Delegate.GetNumberOfCells(this);
            for (int i = 0; i < count; i++)
            {
                EnhancedScrollerCellView cell = Delegate.GetCellView(this, i, i);
                cell.transform.SetParent(transform, false);
                cells.Add(cell);
            }
        }
    }
}
