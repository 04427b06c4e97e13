using System.Windows.Media.Media3D;

namespace Indigo.Quibbler.Controls
{
	/// <summary>
	/// Where a view puts one item: its offset, turned by Angle degrees about Axis. A zero Axis keeps
	/// the axis the item has.
	/// </summary>
	public class Motion
	{
		public double X { get; set; }
		public double Y { get; set; }
		public double Z { get; set; }
		public Vector3D Axis { get; set; }
		public double Angle { get; set; }
	}
}
