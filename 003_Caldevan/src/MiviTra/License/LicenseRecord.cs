/*
 * Holds a license type, a serial and a date, and reads or writes them as 16 bytes in the order
 * int, int, long; LicenseStore does this once for each stored record.
 */
using System;
using System.IO;

namespace MiviTra.License {
  internal sealed class LicenseRecord {
    private LicenseType type;
    private int serial = 0;
    private long date = 0L;

    internal void Read(BinaryReader reader) {
      this.type = (LicenseType)reader.ReadInt32();
      this.serial = reader.ReadInt32();
      this.date = reader.ReadInt64();
    }

    internal void Write(BinaryWriter writer) {
      writer.Write((int)this.type);
      writer.Write(this.serial);
      writer.Write(this.date);
    }

    internal LicenseType Type {
      get { return this.type; }
      set { this.type = value; }
    }

    internal int Serial {
      get { return serial; }
      set { serial = value; }
    }

    /// <summary>
    /// A raw tick count, not a DateTime.
    /// </summary>
    internal long Date {
      get { return date; }
      set { date = value; }
    }
  }
}
