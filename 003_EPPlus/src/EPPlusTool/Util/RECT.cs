/*
 * Holds a rectangle as four integer edges: left, top, right, bottom.
 */
using System.Management;
using System.Windows.Media.Animation;
using EPPlusTool.Util;


namespace EPPlusTool.Util
{
	public struct RECT
	{
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;
		}
	}
