/*
 * Marshalling struct that holds 640 × 480 = 307,200 ColorCust pixels inline.
 */
using UnityEngine;
using System.Runtime.InteropServices;

namespace Kinect
{
	[StructLayout(LayoutKind.Sequential)]
	public struct ColorBuffer
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 640*480)]
		public ColorCust[] pixels;
	};
}
