using System;
using System.Data;
using System.Data.Common;
using System.Runtime.InteropServices;
using System.Threading;
using MiviTra.Common;

namespace MiviTra.Common
{
	/// <summary>
	/// Defines the various possible settings for the client-side BulkLoadProtocol.
	/// </summary>
	internal enum CommonBulkLoadProtocol
	{
		/// <summary>
		/// The connection will use the protocol configured for the provider.
		/// </summary>
		Auto,

		/// <summary>
		/// The connection will use the enhanced bulk load protocol when loading rows into the database.
		/// </summary>
		Bulk,

		/// <summary>
		/// The connection will use the original, standard protocol when loading rows into the database.
		/// </summary>
		Standard
	}

	internal enum CommonConnectionPoolBehavior
	{
		Fifo = 0,
		LeastRecentlyUsed = 1,
		Lifo = 2,
		MostRecentlyUsed = 3,
		MostFrequentlyUsed = 4,
		LeastFrequentlyUsed = 5
	}

	internal enum CommonMaxPoolSizeBehavior
	{
		HardCap = 0,
		SoftCap = 1
	}

	/// <summary>
	/// Flags enum, so values combine by bitwise OR and are tested by mask.
	/// </summary>
	[Flags]
	internal enum CommonSchemaOptions
	{
		ShowDescriptions = 0x01,
		IncludeSynonyms = 0x02,
		ShowColumnDefaults = 0x04,
		ShowParameterDefaults = 0x08,
		FixParameterDirections = 0x10,
		ShowProcedureDefinitions = 0x20,
		ShowViewDefinitions = 0x40,
		ShowObjectsIgnoringPermissions = 0x80,
		/// <summary>
		/// Shares bit 0x80 with ShowObjectsIgnoringPermissions, so setting either one sets the
		/// other.
		/// </summary>
		IgnoreUserPermissions = 0x80,
		/// <summary>
		/// -1 has every bit set, so it also covers any flag added later.
		/// </summary>
		ShowAll = -1
	}

	internal enum CommonStatementCacheMode
	{
		ExplicitOnly = 0,
		Auto = 1
	}

	internal enum ChangeKind
	{
		FirstChange = 0,
		SecondChange = 1,
		ThirdChange = 2
	}

	/// <summary>
	/// Both fields start at offset 0, so writing one reinterprets the same 8 bytes as the other
	/// with no numeric conversion.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	internal struct NumericBits
	{
		[FieldOffset(0)]
		internal long AsLong;

		[FieldOffset(0)]
		internal double AsDouble;
	}

	internal enum ResultKind
	{
		NoResult = 0,
		SingleResult = 1,
		MultipleResults = 2
	}

	internal enum ErrorCode
	{
		Unknown = 0,
		Timeout = 1,
		Disconnected = 2,
		Syntax = 3,
		Constraint = 4,
		Overflow = 5,
		Truncated = 6,
		Denied = 7,
		Missing = 8,
		Duplicate = 9,
		Locked = 10,
		Corrupt = 11,
		Expired = 12,
		Invalid = 13,
		Unsupported = 14,
		Stale = 15,
		Conflict = 16,
		Aborted = 17
	}
}
