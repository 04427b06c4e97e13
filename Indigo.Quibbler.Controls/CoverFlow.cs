using System.Windows.Media.Media3D;

namespace Indigo.Quibbler.Controls
{
	/// <summary>
	/// The selected item faces the viewer in front; the items before it stand to its left and
	/// the items after it to its right, turned by TiltAngle towards the middle.
	/// </summary>
	public class CoverFlow : ViewStateBase
	{
		#region Overridables


		protected override Motion GetPreviousMotion(int index)
		{
			return new Motion()
			{
				X = -Owner.FrontItemGap - (Owner.SelectedIndex - index - 1) * Owner.ItemGap,
				Axis = new Vector3D(0, 1, 0),
				Angle = Owner.TiltAngle
			};
		}


		protected override Motion GetSelectionMotion(int index)
		{
			return new Motion()
			{
				Z = Owner.HideSelection ? 0 : Owner.PopoutDistance,
				Axis = new Vector3D(0, 1, 0),
				Angle = 0
			};
		}


		protected override Motion GetNextMotion(int index)
		{
			return new Motion()
			{
				X = Owner.FrontItemGap + (index - Owner.SelectedIndex - 1) * Owner.ItemGap,
				Axis = new Vector3D(0, 1, 0),
				Angle = -Owner.TiltAngle
			};
		}


		#endregion
	}
}
