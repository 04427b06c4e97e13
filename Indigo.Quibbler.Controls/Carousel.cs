using System;
using System.Windows.Media.Media3D;

namespace Indigo.Quibbler.Controls
{
	/// <summary>
	/// Puts the items on a ring that turns so the selected item stands in front, facing the
	/// viewer; the ring grows with the number of items so that they do not overlap.
	/// </summary>
	public class Carousel : ViewStateBase
	{
		/// <summary>
		/// Each item takes its width and an ItemGap of the ring, and the ring is at least 1 across.
		/// </summary>
		public double Radius
		{
			get
			{
				return Math.Max(1, Owner.Children.Count * (1 + Owner.ItemGap) / (2 * Math.PI));
			}
		}


		#region Overridables


		protected override Motion GetPreviousMotion(int index)
		{
			return _GetRingMotion(index, 0);
		}


		protected override Motion GetSelectionMotion(int index)
		{
			return _GetRingMotion(index, Owner.HideSelection ? 0 : Owner.PopoutDistance);
		}


		protected override Motion GetNextMotion(int index)
		{
			return _GetRingMotion(index, 0);
		}


		#endregion


		#region Private methods


		/// <summary>
		/// The item's angle on the ring counts from the selection, so the selected item is at the
		/// front (Z 0) and the ring lies behind it.
		/// </summary>
		private Motion _GetRingMotion(int index, double popout)
		{
			double angle = (index - Owner.SelectedIndex) * 360.0 / Math.Max(1, Owner.Children.Count);
			double radian = Math.PI * angle / 180.0;
			return new Motion()
			{
				X = Radius * Math.Sin(radian),
				Y = Owner.FrontItemGap,
				Z = Radius * (Math.Cos(radian) - 1) + popout,
				Axis = new Vector3D(0, 1, 0),
				Angle = angle
			};
		}


		#endregion
	}
}
