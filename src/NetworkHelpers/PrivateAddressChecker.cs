using System;
using System.Net;
using System.Runtime.CompilerServices;
using System.Net.Sockets;

namespace NetworkHelpers
{
    internal static class PrivateAddressChecker
    {
        private static readonly uint Loopback = ToNumber(new byte[]
        {
            127, 0, 0, 1
        });

        private static readonly uint ClassAEnd = ToNumber(new byte[]
        {
            10, 255, 255, 255
        });

        private static readonly uint ClassAStart = ToNumber(new byte[]
        {
            10, 0, 0, 1
        });

        private static readonly uint ClassBEnd = ToNumber(new byte[]
        {
            172, 31, 255, 255
        });

        private static readonly uint ClassBStart = ToNumber(new byte[]
        {
            172, 16, 0, 1
        });

        private static readonly uint ClassCEnd = ToNumber(new byte[]
        {
            192, 168, 255, 255
        });

        private static readonly uint ClassCStart = ToNumber(new byte[]
        {
            192, 168, 0, 1
        });

        /// <summary>
        /// 是否为内网
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsPrivateAddress(string address)
        {
            // IPAddress.Parse throws FormatException on text that is not an address, before any
            // range check runs.
            return IsPrivate(IPAddress.Parse(address));
        }

        /// <summary>
        /// 是否为内网
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsPrivate(this IPAddress address)
        {
            if (address.AddressFamily == AddressFamily.InterNetwork)
            {
                var number = ToNumber(address.GetAddressBytes());

                if (number == Loopback || ((number >= ClassAStart && number <= ClassAEnd) || (number >= ClassBStart && number <= ClassBEnd) || (number >= ClassCStart && number <= ClassCEnd)))
                {
                    return true;
                }

                return false;
            }

            throw new NotSupportedException();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static uint ToNumber(byte[] bytes)
        {
            return bytes[0] * 256u * 256u * 256u + bytes[1] * 256u * 256u + bytes[2] * 256u + bytes[3];
        }
    }
}
