/*
 * Abstract base for handles: each carries an integer Identifier, and subclasses decide through
 * HitTest whether a point hits them.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Media;

namespace NGPR.Adorners
{
	/// <summary>
	/// Base class of the hit-test handles that HandleHelper holds.
	/// </summary>
	public abstract class Handle
	{
		/// <summary>
		/// Identifie de manière arbitraire la poignée.
		/// </summary>
		public int Identifier { get; set; }

		/// <summary>
		/// Method called when testing if a specified point hits this handle.
		/// </summary>
		public abstract bool HitTest(Point hitPoint, Rect bounds, Matrix matrix, double zoom);

		/// <summary>
		/// This overload reports no hit unless a subclass overrides it.
		/// </summary>
		public virtual bool HitTest(Point hitPoint, Rect elementRect, double viewZoom)
		{
			return false;
		}
	}
}
