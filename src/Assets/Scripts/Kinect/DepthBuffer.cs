/*
 * Marshalling struct that holds 320 × 240 = 76,800 16-bit depth values inline.
 */
using UnityEngine;
using System.Runtime.InteropServices;

namespace Kinect
{
	[StructLayout(LayoutKind.Sequential)]
	public struct DepthBuffer
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 320*240)]
		public short[] pixels;
	};
}
