using System.Linq;

namespace Indigo.Quibbler.Controls
{
	/// <summary>
	/// A layout of the ElementFlow: it gives the Motion of each item from where the item stands
	/// against the selection, and moves the selection when the flow is scrolled.
	/// </summary>
	public abstract class ViewStateBase
	{
		public ElementFlow Owner { get; set; }


		/// <summary>
		/// When set, the ElementFlow draws the items in the order GetRenderingOrder gives.
		/// </summary>
		public bool HandlesRenderingOrder { get; protected set; }


		/// <summary>
		/// The motion of the item before, at or after the selection.
		/// </summary>
		public Motion GetMotion(int index)
		{
			if (index < Owner.SelectedIndex)
			{
				return GetPreviousMotion(index);
			}
			if (index == Owner.SelectedIndex)
			{
				return GetSelectionMotion(index);
			}
			return GetNextMotion(index);
		}


		#region Overridables


		protected abstract Motion GetPreviousMotion(int index);


		protected abstract Motion GetSelectionMotion(int index);


		protected abstract Motion GetNextMotion(int index);


		/// <summary>
		/// Moves the selection one item back or forth, and leaves it at the first or last item.
		/// </summary>
		public virtual void Scroll(ScrollDirection direction)
		{
			if (CanScroll(direction))
			{
				Owner.SelectedIndex += (direction == ScrollDirection.Previous) ? -1 : 1;
			}
		}


		public virtual bool CanScroll(ScrollDirection direction)
		{
			if (direction == ScrollDirection.Previous)
			{
				return Owner.SelectedIndex > 0;
			}
			return Owner.SelectedIndex < Owner.Children.Count - 1;
		}


		/// <summary>
		/// The items in their own order.
		/// </summary>
		public virtual int[] GetRenderingOrder()
		{
			return Enumerable.Range(0, Owner.VisibleChildrenCount).ToArray();
		}


		#endregion
	}
}
