/*
 * Provides arithmetic helpers over LargeNumber and readers for machine hardware data.
 * OperatorHelpers wraps LargeNumber operators behind object-typed methods that cast their
 * arguments. Evaluate chains those wrappers into an extended Euclidean modular inverse.
 * NetworkAdapterReader calls the Windows GetAdaptersInfo API, grows its unmanaged buffer once if
 * the first call reports overflow, and renders adapter hardware address bytes as strings.
 * DiskSerialReader declares the kernel32 entry points used to open a device, send it control codes
 * and close its handle.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SecureResources;

namespace Reporting
{
    internal sealed partial class IniFormat
    {
        private sealed partial class OperatorHelpers
        {
            /// <summary>
            /// Computes the inverse of value modulo modulus with the extended Euclidean algorithm,
            /// and hands a single-word modulus to InverseModuloWord instead.
            /// </summary>
            public static LargeNumber Evaluate(LargeNumber value, LargeNumber modulus)
            {
                if (modulus.wordCount == 1u)
                {
                    return (LargeNumber)ToObject(InverseModuloWord(value, modulus.words[0]));
                }

                // Coefficients and quotients each keep a two-entry window, with the older entry in
                // element 0. Each coefficient p(i) = p(i-2) - p(i-1) * q(i-2) is built from that
                // window, so no full history is needed.
                LargeNumber[] coefficients = new LargeNumber[2];
                coefficients[0] = 0;
                coefficients[1] = (LargeNumber)ToNumeric(1);
                LargeNumber[] quotients = new LargeNumber[2];
                LargeNumber[] remainders = new LargeNumber[2];
                remainders[0] = 0;
                remainders[1] = (LargeNumber)ToNumeric(0);

                int step = 0;
                LargeNumber left = modulus;
                LargeNumber right = value;
                Evaluator evaluator = new Evaluator(modulus);

                while (IsNotEqualTo(right, 0u))
                {
                    // The coefficient update waits until the third pass because it uses the
                    // quotient from two divisions back. For value 3 and modulus 7 the passes give
                    // quotients 2 then 3 and remainders 1 then 0, so the loop ends before any
                    // update.
                    if (step > 1)
                    {
                        LargeNumber next = (LargeNumber)SubtractModulo(evaluator, coefficients[0], coefficients[1] * quotients[0]);
                        coefficients[0] = coefficients[1];
                        coefficients[1] = next;
                    }

                    // Divide returns the quotient in element 0 and the remainder in element 1.
                    LargeNumber[] division = (LargeNumber[])Divide(left, right);
                    quotients[0] = quotients[1];
                    quotients[1] = division[0];
                    remainders[0] = remainders[1];
                    remainders[1] = division[1];
                    left = right;
                    right = division[1];
                    step++;
                }

                // When the loop ends, remainders[1] is zero and remainders[0] holds the remainder
                // before it. That value must be 1 for the inverse to exist, otherwise an
                // ArithmeticException is raised.
                if (IsNotEqualTo(remainders[0], 1u))
                {
                    throw new ArithmeticException(SecureResourceLoader.DecryptText(2350));
                }

                // Applies the last coefficient step. For 3 mod 7 this is 0 - 1 * 2 = -2, which
                // modulo 7 is 5, and 3 * 5 = 15 leaves 1.
                return (LargeNumber)SubtractModulo(evaluator, coefficients[0], Multiply(coefficients[1], quotients[0]));
            }

            internal static void ReleaseValue(object value)
            {
                ((LargeNumber)value).Clear();
            }

            /// <summary>
            /// These wrappers take and return object and cast to LargeNumber, so an argument of any
            /// other type throws InvalidCastException.
            /// </summary>
            internal static object ToObject(uint value)
            {
                return (LargeNumber)value;
            }

            internal static ComparisonResult Compare(object left, object right)
            {
                return CompareNumbers((LargeNumber)left, (LargeNumber)right);
            }

            internal static object ToNumeric(int value)
            {
                return (LargeNumber)value;
            }

            internal static object ShiftRight(object value, int count)
            {
                return (LargeNumber)value >> count;
            }

            internal static object Remainder(object left, object right)
            {
                return (LargeNumber)left % (LargeNumber)right;
            }

            internal static bool IsEqualTo(object value, uint other)
            {
                return (LargeNumber)value == other;
            }

            internal static uint RemainderUnsigned(object value, uint divisor)
            {
                return (LargeNumber)value % divisor;
            }

            internal static uint InverseModuloWord(object value, uint modulus)
            {
                return ModularInverse((LargeNumber)value, modulus);
            }

            internal static object SubtractModulo(object evaluator, object left, object right)
            {
                return ((Evaluator)evaluator).Subtract((LargeNumber)left, (LargeNumber)right);
            }

            internal static object Divide(object left, object right)
            {
                return DivideWithRemainder((LargeNumber)left, (LargeNumber)right);
            }

            internal static bool IsNotEqualTo(object value, uint other)
            {
                return (LargeNumber)value != other;
            }

            internal static object Multiply(object left, object right)
            {
                return (LargeNumber)left * (LargeNumber)right;
            }
        }

        internal class NetworkAdapterReader
        {
            /// <summary>
            /// Win32 ERROR_BUFFER_OVERFLOW, returned when the buffer is too small. The call then
            /// writes the size it needs into bufferLength.
            /// </summary>
            private const int ErrorBufferOverflow = 111;

            [DllImport("iphlpapi.dll", EntryPoint = "GetAdaptersInfo", CharSet = CharSet.Ansi)]
            public static extern int GetAdaptersInfo(IntPtr adapterInfo, ref Int64 bufferLength);

            /// <summary>
            /// Returns the hardware address of the first listed adapter as a string of formatted
            /// bytes. The string stays empty if the API call fails or throws.
            /// </summary>
            internal static string GetFirstAdapterAddress()
            {
                string address = string.Empty;
                try
                {
                    // Starts with room for one adapter record. With several adapters the first
                    // call overflows, and a single reallocation to the reported size lets the
                    // second call succeed.
                    Int64 bufferLength = Marshal.SizeOf(typeof(AdapterInfoTable));
                    IntPtr buffer = Marshal.AllocHGlobal(new IntPtr(bufferLength));
                    int result = GetAdaptersInfo(buffer, ref bufferLength);
                    if (result == ErrorBufferOverflow)
                    {
                        buffer = Marshal.ReAllocHGlobal(buffer, new IntPtr(bufferLength));
                        result = GetAdaptersInfo(buffer, ref bufferLength);
                    }

                    // Zero is NO_ERROR; any other result leaves the address empty.
                    if (result == 0)
                    {
                        AdapterInfoTable adapter = (AdapterInfoTable)Marshal.PtrToStructure(buffer, typeof(AdapterInfoTable));
                        // Only the first AddressLength bytes of the fixed Address array are valid.
                        // Each is formatted with the same decrypted format string and appended.
                        for (int index = 0; index < adapter.AddressLength; index++)
                        {
                            address += adapter.Address[index].ToString(SecureResourceLoader.DecryptText(996));
                        }
                    }

                    Marshal.FreeHGlobal(buffer);
                }
                catch
                {
                }
                return address;
            }

            /// <summary>
            /// Works like GetFirstAdapterAddress but follows each record's Next pointer through the
            /// list the API builds inside the buffer. It produces one string per adapter, in list
            /// order.
            /// </summary>
            internal static string[] GetAdapterAddresses()
            {
                List<string> addresses = new List<string>();
                try
                {
                    Int64 bufferLength = Marshal.SizeOf(typeof(AdapterInfoTable));
                    IntPtr buffer = Marshal.AllocHGlobal(new IntPtr(bufferLength));
                    int result = GetAdaptersInfo(buffer, ref bufferLength);
                    if (result == ErrorBufferOverflow)
                    {
                        buffer = Marshal.ReAllocHGlobal(buffer, new IntPtr(bufferLength));
                        result = GetAdaptersInfo(buffer, ref bufferLength);
                    }

                    if (result == 0)
                    {
                        IntPtr current = buffer;
                        do
                        {
                            string address = string.Empty;
                            AdapterInfoTable adapter = (AdapterInfoTable)Marshal.PtrToStructure(current, typeof(AdapterInfoTable));
                            for (int index = 0; index < adapter.AddressLength; index++)
                            {
                                address += adapter.Address[index].ToString(SecureResourceLoader.DecryptText(996));
                            }
                            addresses.Add(address);
                            // Next points inside the same buffer, so reading it is valid only
                            // until the buffer is freed below. A null pointer marks the last
                            // adapter.
                            current = adapter.Next;
                        }
                        while (current != IntPtr.Zero);
                    }

                    Marshal.FreeHGlobal(buffer);
                }
                catch
                {
                }
                // An exception keeps the addresses collected so far, and a failure before the walk
                // gives an empty array.
                return addresses.ToArray();
            }
        }

        internal partial class DiskSerialReader
        {
            /// <summary>
            /// Plain kernel32 declarations for opening a device, sending it control codes and
            /// closing its handle. Only DeviceIoControl records the last Win32 error for
            /// Marshal.GetLastWin32Error.
            /// </summary>
            [DllImport("kernel32.dll")]
            static extern IntPtr CreateFile(String lpFileName, UInt32 dwDesiredAccess, Int32 dwShareMode, IntPtr lpSecurityAttributes, Int32 dwCreationDisposition, Int32 dwFlagsAndAttributes, IntPtr hTemplateFile);
            [DllImport("kernel32.dll")]
            static extern Boolean CloseHandle(IntPtr hObject);
            [DllImport("kernel32.dll", SetLastError = true)]
            internal static extern Boolean DeviceIoControl(IntPtr hDevice,
                                                       UInt32 dwIoControlCode, IntPtr lpInBuffer, UInt32 nInBufferSize,
                                                       [Out] IntPtr lpOutBuffer, UInt32 nOutBufferSize,
                                                       ref UInt32 lpBytesReturned, IntPtr lpOverlapped);
        }
    }
}
