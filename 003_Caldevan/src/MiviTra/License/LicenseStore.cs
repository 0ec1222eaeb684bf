/*
 * Keeps a list of LicenseRecord entries in one binary file in the given directory, laid out as a
 * version int, a count int and then each record's bytes. Load appends the file's records to the
 * list, so a second Load on the same store repeats them. Save writes the whole list back.
 */
using System.Collections.Generic;
using System.IO;

namespace MiviTra.License {
  internal sealed class LicenseStore {
    private const string FileName = "JalroNia.dat";
    private readonly string filePath;
    private const int FileVersion = 1;
    private List<LicenseRecord> records;

    internal LicenseStore(string directory) {
      this.filePath = Path.Combine(directory, FileName);
      records = new List<LicenseRecord>();
    }

    internal bool Exists {
      get { return File.Exists(filePath); }
    }

    internal void Load() {
      Stream stream = null;
      BinaryReader reader = null;

      try {
        stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        reader = new BinaryReader(stream);

        int version = reader.ReadInt32();
        // Only version 1 is accepted; any other leading int throws before the count is read.
        if (version != 1) {
          throw new System.InvalidOperationException("File version mismatch");
        }

        int count = reader.ReadInt32();

        // A count of zero or less reads no records.
        for (int index = 0; index < count; index++) {
          LicenseRecord record = new LicenseRecord();
          record.Read(reader);
          records.Add(record);
        }
      }
      finally {
        if (reader != null) {
          // Closing the reader also closes the stream under it; the stream's own Close then has no
          // further effect.
          reader.Close();
        }

        if (stream != null) {
          stream.Close();
        }
      }
    }

    internal void Add(LicenseRecord record) {
      records.Add(record);
    }

    internal void Save() {
      FileStream stream = null;
      BinaryWriter writer = null;

      try {
        // FileMode.Create replaces any existing file, so the file afterwards holds exactly the
        // list in memory.
        stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Write);
        writer = new BinaryWriter(stream);

        writer.Write(FileVersion);
        writer.Write(records.Count);

        foreach (LicenseRecord record in records) {
          record.Write(writer);
        }
      }
      finally {
        if (writer != null) {
          writer.Close();
        }

        if (stream != null) {
          stream.Close();
        }
      }
    }
  }
}
