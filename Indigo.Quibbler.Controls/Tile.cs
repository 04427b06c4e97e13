namespace Indigo.Quibbler.Controls
{
	/// <summary>
	/// A flat grid of VisibleColumns with the selected row at the top; it scrolls a row at a time
	/// like Tile3D, and rows before the selection move up out of view.
	/// </summary>
	public class Tile : Tile3D
	{
		public Tile()
		{
			HandlesRenderingOrder = false;
		}


		#region Overridables


		protected override Motion GetPreviousMotion(int index)
		{
			return _GetGridMotion(index, 0);
		}


		protected override Motion GetSelectionMotion(int index)
		{
			return _GetGridMotion(index, Owner.HideSelection ? 0 : Owner.PopoutDistance);
		}


		protected override Motion GetNextMotion(int index)
		{
			return _GetGridMotion(index, 0);
		}


		#endregion


		#region Private methods


		/// <summary>
		/// Items are 1 wide and 1 / AspectRatio high; columns are spaced as in Tile3D, rows by the
		/// item height and an ItemGap. The selected row sits at FrontItemGap, as in Tile3D, and
		/// later rows below it.
		/// </summary>
		private Motion _GetGridMotion(int index, double popout)
		{
			int row = index / VisibleColumns - Owner.SelectedIndex / VisibleColumns;
			int column = index % VisibleColumns;
			return new Motion()
			{
				X = (column - HorizontalCenter) * (1 + Owner.ItemGap * AspectRatio),
				Y = -row * (1 / AspectRatio + Owner.ItemGap) + Owner.FrontItemGap,
				Z = popout
			};
		}


		#endregion
	}
}
