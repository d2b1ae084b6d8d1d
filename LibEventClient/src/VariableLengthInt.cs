/*
 * Writes and reads signed longs in a variable-length format. The first byte carries a continuation
 * bit (128), a sign bit (64) and the low six bits of the magnitude, and each later byte carries
 * seven more bits plus its own continuation bit. Main round-trips sample values to the console.
 */
using System;
using System.IO;

public class VariableLengthInt {
	/// <summary>
	/// Read stops once shift reaches this, which is after at most ten bytes (6 + 9 × 7 = 69).
	/// </summary>
	const int MAX_BITS = 69;

	const byte MORE_BIT = 128;
	const byte SIGN_BIT = 64;
	const byte SIX_BITS = 63;
	const byte SEVEN_BITS = 127;

	public static void Main ()
	{
		MemoryStream ms = new MemoryStream ();
		BinaryWriter w = new BinaryWriter (ms);
		BinaryReader r = new BinaryReader (ms);

		// These two raw bytes read back as the first value: 191 gives 63 with the continuation bit
		// set, then 63 adds 63 << 6, giving 4095.
		w.Write ((byte)191);
		w.Write ((byte)63);

		Write (w, 5);
		Write (w, -1);
		Write (w, long.MinValue + 1);
		Write (w, ((long)1) << 50);
		Write (w, 0);
		Write (w, int.MaxValue);
		Write (w, short.MinValue);

		ms.Seek (0, SeekOrigin.Begin);

		Console.WriteLine (Read (r));
		Console.WriteLine (Read (r));
		Console.WriteLine (Read (r));
		Console.WriteLine (Read (r));
		Console.WriteLine (Read (r));
		Console.WriteLine (Read (r));
		Console.WriteLine (Read (r));
		Console.WriteLine (Read (r));

	}

	public static long Read (BinaryReader s)
	{
		return Read7BitEncodedInt (s);
	}

	public static void Write (BinaryWriter s, long val)
	{
		Write7BitEncodedInt (s, val);
	}

	private static long Read7BitEncodedInt (BinaryReader s)
	{
		long magnitude = 0;
		int shift = 0;
		short sign = 1;
		byte b;
		do {
			b = s.ReadByte ();
			if (shift == 0) {
				if ((b & SIGN_BIT) != 0) {
					sign = -1;
				}
				magnitude |= ((long)(SIX_BITS & b)) << shift;
				shift += 6;
			} else {
				magnitude |= ((long)(SEVEN_BITS & b)) << shift;
				shift += 7;
			}
		} while ((b & MORE_BIT) != 0 && shift < MAX_BITS);
		return magnitude * sign;
	}

	/// <summary>
	/// Example: 5 is written as 0x05; -1 as 0x41; 100 as 0xA4 then 0x01 (36 in the low six bits, 1
	/// shifted up by 6).
	/// </summary>
	private static void Write7BitEncodedInt (BinaryWriter s, long val)
	{
		long k = val;
		byte numBytes = 1;
		byte written = 0;
		if (k < 0) {
			k = ~k + 1;
			written |= SIGN_BIT;
		}
		if (k >= SIGN_BIT) {
			written |= MORE_BIT;
		}
		written |= (byte)(SIX_BITS & k);
		s.Write (written);
		k >>= 6;
		while (k >= MORE_BIT) {
			s.Write ((byte)(MORE_BIT | k));
			k >>= 7;
			numBytes++;
		}
		// The last byte, which has no continuation bit, is written only when the first byte
		// promised more; for example, 64 becomes 0x80 then 0x01.
		if ((written & MORE_BIT) != 0) {
			s.Write ((byte)k);
		}
	}
}
