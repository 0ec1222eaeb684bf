// Stand-in for the database server that the provider talks to (a test tool; not part of the product).
// Wire layer: 30-byte packet header, big-endian primitives, the connect-string scramble, text encodings.
using System.Buffers.Binary;
using System.Text;

namespace PsqlServer;

/// <summary>One request packet: header fields and the payload, read with big-endian primitives.</summary>
sealed class Packet
{
    public const int Magic = 666000666;
    public int Function;
    public short Number, Code;   // request number (offset 24); return code in replies (offset 26)
    public byte[] Body = Array.Empty<byte>();
    public int Pos;
    public Encoding Text = Encoding.ASCII;

    /// <summary>Reads one packet (header + payload); null at end of stream.</summary>
    public static Packet Read(Stream s)
    {
        var h = new byte[30];
        if (!ReadFully(s, h, 30)) return null;
        int magic = BinaryPrimitives.ReadInt32BigEndian(h);
        if (magic != Magic) throw new IOException($"bad packet magic {magic:X8}");
        int total = BinaryPrimitives.ReadInt32BigEndian(h.AsSpan(4));
        var p = new Packet
        {
            Function = BinaryPrimitives.ReadInt32BigEndian(h.AsSpan(20)),
            Number = BinaryPrimitives.ReadInt16BigEndian(h.AsSpan(24)),
            Code = BinaryPrimitives.ReadInt16BigEndian(h.AsSpan(26)),
            Body = new byte[Math.Max(0, total - 30)]
        };
        if (!ReadFully(s, p.Body, p.Body.Length)) throw new EndOfStreamException();
        return p;
    }

    public static bool ReadFully(Stream s, byte[] buf, int n)
    {
        int got = 0;
        while (got < n)
        {
            int r = s.Read(buf, got, n - got);
            if (r <= 0) return false;
            got += r;
        }
        return true;
    }

    public int Left => Body.Length - Pos;
    public bool More(int n) => Left >= n;
    public byte U8() => Pos < Body.Length ? Body[Pos++] : (byte)0;
    public bool Bool() => U8() != 0;
    public short I16() { if (!More(2)) { Pos = Body.Length; return 0; } var v = BinaryPrimitives.ReadInt16BigEndian(Body.AsSpan(Pos)); Pos += 2; return v; }
    public int I32() { if (!More(4)) { Pos = Body.Length; return 0; } var v = BinaryPrimitives.ReadInt32BigEndian(Body.AsSpan(Pos)); Pos += 4; return v; }
    public int PeekI32(int at = 0) => More(at + 4) ? BinaryPrimitives.ReadInt32BigEndian(Body.AsSpan(Pos + at)) : int.MinValue;
    public float F32() => BitConverter.Int32BitsToSingle(I32());
    public double F64() { long hi = (uint)I32(), lo = (uint)I32(); return BitConverter.Int64BitsToDouble(hi << 32 | lo); }
    public byte[] Raw(int n) { n = Math.Max(0, Math.Min(n, Left)); var b = Body.AsSpan(Pos, n).ToArray(); Pos += n; return b; }

    /// <summary>i32 byte length + bytes; -1 is null.</summary>
    public byte[] Bytes() { int n = I32(); return n < 0 ? null : Raw(n); }

    /// <summary>A str in the given encoding; a trailing NUL terminator (1 or 2 bytes) is dropped.</summary>
    public string Str(Encoding e = null)
    {
        var b = Bytes();
        return b == null ? null : Codec.Decode(b, e ?? Text);
    }

    public DateTime Date() { int y = I16(), m = I16(), d = I16(); return SafeDate(y, m, d, 0, 0, 0, 0); }
    public TimeSpan Time() { int h = I16(), m = I16(), s = I16(); return new TimeSpan(h, m, s); }
    public DateTime Timestamp()
    {
        int y = I16(), mo = I16(), d = I16(), h = I16(), mi = I16(), s = I16();
        long f = (uint)I32();
        // The Lna rendering sends milliseconds (or 100-ns ticks from a string), Connector nanoseconds.
        long ticks = f < 1000 ? f * TimeSpan.TicksPerMillisecond : f / 100;
        return SafeDate(y, mo, d, h, mi, s, ticks);
    }

    static DateTime SafeDate(int y, int mo, int d, int h, int mi, int s, long ticks)
    {
        try { return new DateTime(y, mo, d, h, mi, s).AddTicks(ticks); }
        catch (ArgumentException) { return DateTime.MinValue; }
    }
}

/// <summary>Builds one reply packet: payload written big-endian, header filled at Send.</summary>
sealed class Reply
{
    readonly MemoryStream ms = new();
    public Encoding Text = Encoding.ASCII;
    public short Code;

    public Reply() { ms.Write(new byte[30]); }
    public Reply I16(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteInt16BigEndian(b, (short)v); ms.Write(b); return this; }
    public Reply I32(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32BigEndian(b, v); ms.Write(b); return this; }
    public Reply U8(int v) { ms.WriteByte((byte)v); return this; }
    public Reply F32(float v) => I32(BitConverter.SingleToInt32Bits(v));
    public Reply F64(double v) { long l = BitConverter.DoubleToInt64Bits(v); I32((int)(l >> 32)); return I32((int)l); }
    public Reply Raw(byte[] b) { ms.Write(b); return this; }
    public Reply Zeros(int n) { ms.Write(new byte[n]); return this; }
    /// <summary>i32 length + bytes (never -1 towards the client).</summary>
    public Reply Bytes(byte[] b) { b ??= Array.Empty<byte>(); I32(b.Length); return Raw(b); }
    public Reply Str(string s, Encoding e = null) => Bytes((e ?? Text).GetBytes(s ?? ""));
    public Reply Date(DateTime d) => I16(d.Year).I16(d.Month).I16(d.Day);
    public Reply Time(TimeSpan t) => I16(t.Hours).I16(t.Minutes).I16(t.Seconds);
    /// <summary>6 x i16 + i32 fraction in nanoseconds (Connector's PacketReader.ReadDateTime; Lna ignores it).</summary>
    public Reply Timestamp(DateTime d)
    {
        long frac = d.Ticks % TimeSpan.TicksPerSecond;
        return I16(d.Year).I16(d.Month).I16(d.Day).I16(d.Hour).I16(d.Minute).I16(d.Second).I32((int)(frac * 100));
    }
    public Reply Guid(Guid g)
    {
        var b = g.ToByteArray();
        I32(BitConverter.ToInt32(b, 0)).I16(BitConverter.ToInt16(b, 4)).I16(BitConverter.ToInt16(b, 6));
        return Raw(b[8..]);
    }

    /// <summary>Header: magic, total, 0, 0, D, D, function echo, request number echo, return code, 0.</summary>
    public byte[] Build(int function, short number)
    {
        var b = ms.ToArray();
        int total = b.Length, d = total - 16;
        BinaryPrimitives.WriteInt32BigEndian(b, Packet.Magic);
        BinaryPrimitives.WriteInt32BigEndian(b.AsSpan(4), total);
        BinaryPrimitives.WriteInt32BigEndian(b.AsSpan(12), d);
        BinaryPrimitives.WriteInt32BigEndian(b.AsSpan(16), d);
        BinaryPrimitives.WriteInt32BigEndian(b.AsSpan(20), function);
        BinaryPrimitives.WriteInt16BigEndian(b.AsSpan(24), number);
        BinaryPrimitives.WriteInt16BigEndian(b.AsSpan(26), Code);
        return b;
    }
}

static class Codec
{
    static Codec() { Encoding.RegisterProvider(CodePagesEncodingProvider.Instance); }

    public static string Decode(byte[] b, Encoding e)
    {
        var s = e.GetString(b);
        int z = s.IndexOf('\0');
        return z >= 0 ? s[..z] : s;
    }

    /// <summary>
    /// Picks the text encoding the client used for its connect string: UTF-16LE when the odd bytes are
    /// mostly zero (the provider's default under Mono, code page 1200), else UTF-8 when the bytes are valid
    /// UTF-8 (ASCII included), else code page 1252.
    /// </summary>
    public static Encoding Detect(byte[] b)
    {
        if (b.Length >= 2 && b.Length % 2 == 0)
        {
            int oddZero = 0, evenZero = 0;
            for (int i = 0; i < b.Length; i++) if (b[i] == 0) { if ((i & 1) == 1) oddZero++; else evenZero++; }
            if (oddZero * 2 >= b.Length / 2 && evenZero * 4 < b.Length / 2) return new UnicodeEncoding(false, false);
            if (evenZero * 2 >= b.Length / 2 && oddZero * 4 < b.Length / 2) return new UnicodeEncoding(true, false);
        }
        try { new UTF8Encoding(false, true).GetString(b); return new UTF8Encoding(false); }
        catch (DecoderFallbackException) { return Encoding.GetEncoding(1252); }
    }

    static int Gcd(int a, int b) => a == 0 || b == 0 ? (a == 0 ? b : a) : a <= b ? Gcd(a, b % a) : Gcd(a % b, b);

    static byte Rotate(byte v, int n)
    {
        int c = (sbyte)v;
        return (byte)(c << ((c + n) & 7) | c >> (~(c + n) & 7));
    }

    /// <summary>The client's connect-string scramble (Connector ByteMixer.Mix, Lna LnaEnvironment.encrypt).</summary>
    public static void Mix(byte[] data)
    {
        int length = data.Length;
        for (int step = 1; step < length; step++)
        {
            if (Gcd(step, length) > 1) continue;
            for (int k = 0; ;)
            {
                int prev = k;
                k = (k + step) % length;
                if (k == 0) break;
                data[k] ^= Rotate(data[prev], k);
            }
        }
        for (int i = 1; i < length; i++) data[0] ^= data[i];
    }

    /// <summary>Inverse of <see cref="Mix"/> (Connector ByteMixer.ReverseMix, Lna LnaEnvironment.decrypt).</summary>
    public static void Unmix(byte[] data)
    {
        int length = data.Length;
        for (int i = 1; i < length; i++) data[0] ^= data[i];
        for (int step = length - 1; step > 0; step--)
        {
            if (Gcd(step, length) > 1) continue;
            for (int k = length - step; ;)
            {
                int j = k;
                if (j == 0) break;
                k = (k - step + length) % length;
                data[j] ^= Rotate(data[k], j);
            }
        }
    }
}
