using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;

namespace DwarfManager.Table
{
	/// <summary>
	/// <p>Manage a LaborTable.  It's very similar to LaborRuleFrame.ModelManager,
	/// but is abstract to allow wider reuse. That means it's hard to use, but
	/// it's more useful.</p>
	/// </summary>
	public class TableViewer
	{
		// backing table
		private LaborTable table;
		// model methods
		private ITableContentProvider contentProvider;
		private ITableLabelProvider labelProvider;

		/// <summary>
		/// Help combine two enumerations with mixed types into one. This goes into
		/// TableViewer, because we do a bidirectional conversion between the
		/// TableItem objects that form the JTable model and the user's underlying
		/// data model.
		/// </summary>
		private IEnumerable<Pair<T,C>> FitSizeEnumerator<T, C>(
			IEnumerable<T> mainList,
			IList<C> secondList)
		{
			// Runs lazily, so secondList is only resized as the pairs are enumerated. Callers must
			// finish the loop, because surplus entries are removed only after the last pair. C
			// needs a public parameterless constructor, or Invoke fails on a null constructor.
			int idx = 0;
			foreach (T content in mainList)
			{
				if (secondList.Count > idx)
				{
					yield return new Pair<T, C>(content, secondList[idx]);
				}
				else
				{
					C child = (C)typeof(C).GetConstructor(Type.EmptyTypes).Invoke(new object[0]);
					secondList.Add(child);
					yield return new Pair<T,C>(content, child);
				}
				idx++;
			}
			// Walks backwards so the remaining indexes stay valid during RemoveAt. For example, 2
			// contents and 3 items removes index 2.
			for (int j = secondList.Count-1; j >= idx; j--)
			{
				secondList.RemoveAt(j);
			}
		}

		/// <summary>
		/// update the cells of a table item
		/// </summary>
		/// <param name="o">The model item</param>
		/// <param name="item">The corresponding display item</param>
		private void UpdateCells(object o, TableItem item)
		{
			// Compute the size and forground text brush colors
			foreach (Pair<TableColumn, TableCell> pair
			         in this.FitSizeEnumerator<TableColumn, TableCell>(table.AllColumns, item.Cells))
			{
				TableColumn column = pair.Value1;
				TableCell cell = pair.Value2;
				
				// The label provider must be set before Update; only the content provider is
				// checked for null.
				cell.Text = this.labelProvider.GetText(o, column);
				cell.CircleSize = this.labelProvider.GetCircleSize(o, column);
				cell.Brush = this.labelProvider.GetBrush(o, column);
			}
		}

		/// <summary>
		/// Update a bunch of items
		/// </summary>
		/// <param name="content">model contents</param>
		/// <param name="items">corresponding display hierarchy (updated in
		/// place)
		/// </param>
		private void UpdateItems(IEnumerable<object> content, IList<TableItem> items)
		{
			// Recursively check the children for data content
			foreach (Pair<object, TableItem> pair
			         in this.FitSizeEnumerator<object, TableItem>(content, items))
			{
				object childContent = pair.Value1;
				TableItem child = pair.Value2;
				
				this.UpdateCells(childContent, child);
				child.Tag = childContent;
				// Null children mean a leaf. Otherwise Children is replaced by an empty list each
				// time, so nested display items are rebuilt rather than reused.
				IEnumerable<object> subContent = this.contentProvider.GetChildren(childContent);
				if (subContent != null)
				{
					child.Children = new List<TableItem>();
					this.UpdateItems(subContent, child.Children);
				}
				else
				{
					child.Children = null;
				}
			}
		}
		
		// Actions

		/// <summary>
		/// (re)display the labor grid
		/// </summary>
		public void Update()
		{
			// Does nothing until a content provider is assigned.
			if (this.contentProvider != null)
			{
				this.UpdateItems(this.contentProvider.GetElements(), table.Items);
				this.table.Invalidate();
			}
		}
		
		// Constructors
		
		public TableViewer(LaborTable table)
		{
			this.table = table;
		}

		// Properties
		public LaborTable Control { get { return this.table; } }
		
		public ITableContentProvider ContentProvider { get { return this.contentProvider; }
													   set { this.contentProvider = value; } }
		public ITableLabelProvider LabelProvider { get { return this.labelProvider;} 
												   set { this.labelProvider = value; } }
	}
}
