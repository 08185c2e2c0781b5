/*
 * One pixel, stored as four bytes in blue, green, red, alpha order.
 */
using UnityEngine;
using System.Runtime.InteropServices;

namespace Kinect
{
	[StructLayout(LayoutKind.Sequential)]
	public struct ColorCust
	{
		public byte b;
		public byte g;
		public byte r;
		public byte a;
	};
}
