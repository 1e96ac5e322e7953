using System.Runtime.InteropServices;

namespace Brivonia.Win32.Native.Struct
{
    /// <summary>
    /// 描述一个矩形的大小。 
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct Rect
    {
        /// <summary>
        /// 矩形左边在客户端或屏幕坐标中的x坐标。
        /// </summary>
        [FieldOffset(0)]
        public int Left;
        /// <summary>
        /// 矩形上边在客户端或屏幕坐标中的y坐标。
        /// </summary>
        [FieldOffset(4)]
        public int Top;
        /// <summary>
        /// 矩形右边在客户端或屏幕坐标中的x坐标。
        /// <b>Note 注意</b> 矩形的宽度等于<b> Right - Left </b>，
        /// 并且矩形必须是成员的边缘不包括点;例如,如果是左1和右= 2,宽度是1。
        /// </summary>
        [FieldOffset(8)]
        public int Right;
        /// <summary>
        /// 矩形下边在客户端或屏幕坐标中的y坐标。
        /// <b>Note 注意</b> 矩形的高度等于<b> Bottom - Top </b>，
        /// 并且矩形必须是成员的边缘不包括点;例如,如果是上1和底= 2,高度是1。
        /// </summary>
        [FieldOffset(12)]
        public int Bottom;
    }
}
