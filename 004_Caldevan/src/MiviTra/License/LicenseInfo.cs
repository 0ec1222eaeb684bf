using System.IO;

namespace MiviTra.License {
	/// <summary> LicenseInfo instances hold license data and encapsulate its binary serialization. </summary>
	sealed class LicenseInfo {
		/// <summary> Fetches or stores the license kind. </summary>
		internal LicenseKind Type { get { return _Type; } set { _Type = value; } }
		LicenseKind _Type;

		/// <summary> Fetches or store the flags' memory store to be serialized as an integer. </summary>
		internal int Flags { get { return _Flags; } set { _Flags = value; } }
		int _Flags;

		/// <summary> Fetches or stores the expiration value. </summary>
		internal long Expiration { get { return _Expiration; } set { _Expiration = value; } }
		long _Expiration;

		/// <summary> Method in charge of deserializing the license data from a binary reader. </summary>
		/// <param name="reader"> The binary reader from where the data is to be fetched. </param>
		internal void Read(BinaryReader reader) {
			// Read must consume fields in the same order and widths that Write emits them: 4-byte
			// kind, 4-byte flags, 8-byte expiration, 16 bytes in all.
			Type = (LicenseKind)reader.ReadInt32();
			Flags = reader.ReadInt32();
			Expiration = reader.ReadInt64();
		}

		/// <summary> Method in charge of serializing the license data into a binary writer. </summary>
		/// <param name="writer"> The binary writer in charge of storing the data. </param>
		internal void Write(BinaryWriter writer) {
			// The kind is written as its int value so the record stays 16 bytes; changing the
			// order or widths here breaks reading of records already stored.
			writer.Write((int)Type);
			writer.Write(Flags);
			writer.Write(Expiration);
		}
	}
}
