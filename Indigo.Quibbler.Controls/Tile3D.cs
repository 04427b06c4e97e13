/*
 * Places the owner's items in a tilted 3D grid. The column gives X, the row's distance from the
 * selected item's row gives depth Z, and Y comes from Z and the owner's TiltAngle, so with a
 * positive tilt the farther rows rise. The three motion overrides share these helpers. Previous
 * motions add a rotation about the X axis for rows above the selection, the selection motion adds
 * a pop-out in Z, and scrolling moves the selection by a whole row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

namespace Indigo.Quibbler.Controls
{
	public class Tile3D : ViewStateBase
	{
		public Tile3D()
		{
			HandlesRenderingOrder = true;
		}


		/// <summary>
		/// Falls back to 3 when the owner's Rows is zero or negative; VisibleColumns does the same
		/// with Columns.
		/// </summary>
		public int VisibleRows
		{
			get
			{
				if (Owner.Rows <= 0)
				{
					return 3;
				}
				return Owner.Rows;
			}
		}


		public int VisibleColumns
		{
			get
			{
				if (Owner.Columns <= 0)
				{
					return 3;
				}
				return Owner.Columns;
			}
		}


		/// <summary>
		/// Integer division: 3 columns centre on column 1, and 4 columns on column 2.
		/// </summary>
		public int HorizontalCenter
		{
			get
			{
				return VisibleColumns / 2;
			}
		}


		public int VerticalCenter
		{
			get
			{
				return VisibleRows / 2;
			}
		}


		/// <summary>
		/// Element width over height, or 1 instead of dividing by zero.
		/// </summary>
		public double AspectRatio
		{
			get
			{
				if (Owner.ElementHeight == 0)
				{
					return 1;
				}
				return Owner.ElementWidth / Owner.ElementHeight;
			}
		}


		private double ScaleZ
		{
			get
			{
				return 0.75; // the negative distance in rise of Z as a ratio of Y/Z in default behaviour
			}
		}


		#region Overridables


		/// <summary>
		/// Rows above the selected row are turned by 90 degrees plus the tilt; the selected row and
		/// the rows below it stay unrotated.
		/// </summary>
		protected override Motion GetPreviousMotion(int index)
		{
			_EnsureConfig();

			return new Motion()
			{
				X = _GetPositionX(index),
				Y = _GetPositionY(index) + Owner.FrontItemGap,
				Z = _GetPositionZ(index),
				Axis = new Vector3D(1, 0, 0),
				Angle = _GetAxisAngle(index)
			};
		}


		/// <summary>
		/// Moves the item forward by PopoutDistance unless HideSelection is set.
		/// </summary>
		protected override Motion GetSelectionMotion(int index)
		{
			_EnsureConfig();

			return new Motion()
			{
				X = _GetPositionX(index),
				Y = _GetPositionY(index) + Owner.FrontItemGap,
				Z = _GetPositionZ(index) + (Owner.HideSelection ? 0 : Owner.PopoutDistance)
			};
		}


		protected override Motion GetNextMotion(int index)
		{
			_EnsureConfig();

			return new Motion()
			{
				X = _GetPositionX(index),
				Y = _GetPositionY(index) + Owner.FrontItemGap,
				Z = _GetPositionZ(index)
			};
		}


		/// <summary>
		/// Moves the selection to the first item of the previous or next row. With 3 columns and
		/// selection 7, Previous gives 7 - 1 - 3 = 3 and Next gives 9. A target outside 0..Count-1
		/// leaves the selection unchanged, and any other direction acts as Next.
		/// </summary>
		public override void Scroll(ScrollDirection direction)
		{
			int toIndex = Owner.SelectedIndex;
			switch (direction)
			{
				case ScrollDirection.Previous:
					toIndex = Owner.SelectedIndex - Owner.SelectedIndex % VisibleColumns - VisibleColumns;
					Owner.SelectedIndex = toIndex < 0 ? Owner.SelectedIndex : toIndex;
					break;

				case ScrollDirection.Next:
				default:
					toIndex = Owner.SelectedIndex - Owner.SelectedIndex % VisibleColumns + VisibleColumns;
					Owner.SelectedIndex = toIndex > Owner.Children.Count - 1 ? Owner.SelectedIndex : toIndex;
					break;
			}
		}


		/// <summary>
		/// Same arithmetic as Scroll, but any other direction returns false.
		/// </summary>
		public override bool CanScroll(ScrollDirection direction)
		{
			int toIndex = Owner.SelectedIndex;
			switch (direction)
			{
				case ScrollDirection.Previous:
					toIndex = Owner.SelectedIndex - Owner.SelectedIndex % VisibleColumns - VisibleColumns;
					if (toIndex < 0)
					{
						return false;
					}
					break;

				case ScrollDirection.Next:
					toIndex = Owner.SelectedIndex - Owner.SelectedIndex % VisibleColumns + VisibleColumns;
					if (toIndex > Owner.Children.Count - 1)
					{
						return false;
					}
					break;

				default:
					return false;
			}

			return true;
		}


		/// <summary>
		/// Lists the visible children from last to first: 4 visible gives 3, 2, 1, 0.
		/// </summary>
		public override int[] GetRenderingOrder()
		{
			List<int> renderingOrder = new List<int>();
			for(int i=Owner.VisibleChildrenCount-1; i>=0; i--)
			{
				renderingOrder.Add(i);
			}
			return renderingOrder.ToArray();
		}


		#endregion






		#region Private methods


		/// <summary>
		/// Reapplied before every motion, so the rotation pivot is set whenever positions are
		/// computed.
		/// </summary>
		private void _EnsureConfig()
		{
			Owner.RotationPoint = new Point3D(0, -0.25, 0);
		}


		/// <summary>
		/// Floor matters for negative offsets: -1 with 3 columns is row -1, not 0.
		/// </summary>
		private int _GetRow(int index)
		{
			return (int)Math.Floor(((double)index) / VisibleColumns);
		}


		private int _GetColumn(int index)
		{
			return index % VisibleColumns;
		}


		private double _GetRowGap(int index)
		{
			return (_GetRow(index) - _GetRow(Owner.SelectedIndex)) * Owner.ItemGap;
		}


		private double _GetColumnGap(int index)
		{
			return (_GetColumn(index) - HorizontalCenter) * Owner.ItemGap * AspectRatio;
		}


		/// <summary>
		/// Column offset from the centre, plus a gap scaled by the aspect ratio. Example: column 0
		/// of 3, ItemGap 0.1 and aspect 1.5 give -1 - 0.15 = -1.15.
		/// </summary>
		private double _GetPositionX(int index)
		{
			return _GetColumn(index) - HorizontalCenter + _GetColumnGap(index);
		}


		/// <summary>
		/// Example: with a tilt of 30 degrees, Z -0.75 gives Y 0.75 * 0.5 = 0.375.
		/// </summary>
		private double _GetPositionY(int index)
		{
			return _GetPositionZ(index) * Math.Sin(_ToRadianAngle(Owner.TiltAngle)) * -1;
		}


		/// <summary>
		/// Depth counts rows from the selected row. With 3 columns and selection 4 (row 1), index 7
		/// is one row back at Z -0.75, and index 2 is one row forward at 0.75.
		/// </summary>
		private double _GetPositionZ(int index)
		{
			int row0 = _GetRow(Owner.SelectedIndex);
			int rowGap0 = index - row0 * VisibleColumns;
			return -_GetRow(rowGap0) * ScaleZ;
		}


		private double _GetAxisAngle(int index)
		{
			if (_GetRow(index) < _GetRow(Owner.SelectedIndex)) // hide up
			{
				return 90 + Owner.TiltAngle;
			}
			else // hide left or bottom
			{
				return 0;
			}
		}


		private double _ToRadianAngle(double degreeAngle)
		{
			return Math.PI * degreeAngle / 180.0;
		}


		#endregion

	}
}
