/*
 * Holds one license's fields and moves them to and from a binary stream. Read and Write visit the
 * fields in the same fixed order and widths, so a change to one must be matched in the other or
 * stored data will misalign. Only the type, internal serial, date and first flag bit are exposed
 * as properties. The date is kept as raw DateTime ticks, and the flags as a byte of bits changed
 * through SetFlag.
 */
using System.IO;

namespace MiviTra.License {
  internal class LicenseInfo {
    internal const byte FlagBitOne = 1;
    internal const byte FlagBitTwo = 2;
    /// <summary>
    /// Tick counts for one day, one hour and five days, with a DateTime tick being 100 nanoseconds;
    /// IsWithinDays multiplies DayTicks by its day count.
    /// </summary>
    internal const long DayTicks = 864000000000L;
    internal const long HourTicks = 36000000000L;
    internal const long FiveDayTicks = 4320000000000L;
    private LicenseType type;
    private int primeSerial = 0;
    private long dateTicks = 0L;
    private int count = 0;
    private byte flags = 0;
    private bool enabled = false;
    private int usage = 0;
    private bool locked = false;
    private int reserved = 0;
    private int extra;
    /// <summary>
    /// These defaults (serial 15, internalSerial 10000) last only until Read, which overwrites
    /// every field.
    /// </summary>
    private int serial = 15;
    private int internalSerial = 10000;
    private int limit1;
    private int limit2;
    private int limit3;
    private int limit4;
    private int limit5;
    private int limit6;
    private int limit7;
    private int limit8;
    private int limit9;
    private bool option1;
    private bool option2;
    private bool option3;
    private bool option4;
    private bool option5;
    private bool option6;
    private bool option7;
    private bool option8;
    private bool option9;
    private bool option10;

    public LicenseInfo() {}

    internal LicenseType Type {
      get { return type; }
      set { type = value; }
    }

    internal int InternalSerial {
      get { return internalSerial; }

      set { internalSerial = value; }
    }

    internal System.DateTime Date {
      // The ticks are read back as stored, so the DateTimeKind is lost; a new instance with no
      // date gives DateTime.MinValue.
      get { return new System.DateTime(dateTicks); }
      set { dateTicks = value.Ticks; }
    }

    internal bool FirstFlag {
      get { return (flags & FlagBitOne) != 0; }
      set { SetFlag(value, FlagBitOne); }
    }

    internal void Read(BinaryReader reader) {
      // Reads 89 bytes: eight ints, one long, the flags byte and two bools make 43, the nine
      // limits add 36, and the ten options add 10. The int read for type is cast without checking
      // that it is a defined value.
      this.type = (LicenseType)reader.ReadInt32();
      this.primeSerial = reader.ReadInt32();
      this.dateTicks = reader.ReadInt64();
      this.count = reader.ReadInt32();
      this.flags = reader.ReadByte();
      this.enabled = reader.ReadBoolean();
      this.usage = reader.ReadInt32();
      this.locked = reader.ReadBoolean();
      this.reserved = reader.ReadInt32();
      this.extra = reader.ReadInt32();
      this.serial = reader.ReadInt32();
      this.internalSerial = reader.ReadInt32();
      this.limit1 = reader.ReadInt32();
      this.limit2 = reader.ReadInt32();
      this.limit3 = reader.ReadInt32();
      this.limit4 = reader.ReadInt32();
      this.limit5 = reader.ReadInt32();
      this.limit6 = reader.ReadInt32();
      this.limit7 = reader.ReadInt32();
      this.limit8 = reader.ReadInt32();
      this.limit9 = reader.ReadInt32();
      this.option1 = reader.ReadBoolean();
      this.option2 = reader.ReadBoolean();
      this.option3 = reader.ReadBoolean();
      this.option4 = reader.ReadBoolean();
      this.option5 = reader.ReadBoolean();
      this.option6 = reader.ReadBoolean();
      this.option7 = reader.ReadBoolean();
      this.option8 = reader.ReadBoolean();
      this.option9 = reader.ReadBoolean();
      this.option10 = reader.ReadBoolean();
    }

    internal void Write(BinaryWriter writer) {
      writer.Write((int)this.type);
      writer.Write(this.primeSerial);
      writer.Write(this.dateTicks);
      writer.Write(this.count);
      writer.Write(this.flags);
      writer.Write(this.enabled);
      writer.Write(this.usage);
      writer.Write(this.locked);
      writer.Write(this.reserved);
      writer.Write(this.extra);
      writer.Write(this.serial);
      writer.Write(this.internalSerial);
      writer.Write(this.limit1);
      writer.Write(this.limit2);
      writer.Write(this.limit3);
      writer.Write(this.limit4);
      writer.Write(this.limit5);
      writer.Write(this.limit6);
      writer.Write(this.limit7);
      writer.Write(this.limit8);
      writer.Write(this.limit9);
      writer.Write(this.option1);
      writer.Write(this.option2);
      writer.Write(this.option3);
      writer.Write(this.option4);
      writer.Write(this.option5);
      writer.Write(this.option6);
      writer.Write(this.option7);
      writer.Write(this.option8);
      writer.Write(this.option9);
      writer.Write(this.option10);
    }

    private bool IsWithinDays(long days) {
      long now = System.DateTime.Now.Ticks;
      // Stays true until the current local time passes the stored date plus the given days; for a
      // date of noon on day D and days 30, it is still true at noon on day D+30.
      return !(dateTicks + DayTicks * days < now);
    }

    private void SetFlag(bool value, byte bit) {
      if (value) {
        // The bit is tested before it is added or subtracted, so other bits stay intact and
        // repeating a set or clear changes nothing; for example, clearing bit 1 from flags 3 gives
        // 2, and clearing it again leaves 2.
        if ((flags & bit) == 0) {
          flags += bit;
        }
      }
      else {
        if ((flags & bit) != 0) {
          flags -= bit;
        }
      }
    }
  }
}
