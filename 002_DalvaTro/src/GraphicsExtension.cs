/*
 * Extension methods draw or fill a rectangle with rounded corners on a Graphics; both get a
 * temporary path from one shared helper and dispose it after drawing.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DalvaTro
{
	public static class GraphicsExtension
	{
		public static void DrawRoundedRectangle(this Graphics g, Pen pen, RectangleF rect, float radius)
		{
			using (GraphicsPath path = GetRoundedRect(rect, radius))
				g.DrawPath(pen, path);
		}

		public static void FillRoundedRectangle(this Graphics g, Brush brush, RectangleF rect, float radius)
		{
			using (GraphicsPath path = GetRoundedRect(rect, radius))
				g.FillPath(brush, path);
		}
	
		private static GraphicsPath GetRoundedRect(RectangleF rect, float radius)
		{
			// A zero or negative radius gives a plain rectangle with square corners.
			if (radius <= 0)
			{
				GraphicsPath result = new GraphicsPath();
				result.AddRectangle(rect);
				result.CloseFigure();
				return result;
			}
			float diameter = radius * 2;
			var sz = new SizeF(diameter, diameter);
			var arc = new RectangleF(rect.Location, sz);
			GraphicsPath path = new GraphicsPath();
			// The corners are quarter-circle arcs in a square whose side is twice the radius,
			// added clockwise from the top-left. For example, radius 5 uses a 10x10 box in each
			// corner.
			path.AddArc(arc, 180, 90);
			arc.X = rect.Right - diameter;
			path.AddArc(arc, 270, 90);
			arc.Y = rect.Bottom - diameter;
			path.AddArc(arc, 0, 90);
			arc.X = rect.Left;
			path.AddArc(arc, 90, 90);
			path.CloseFigure();
			return path;
		}
	}
}
