/*
 * Numeric protocol codes in a struct with only static members: codes from 1000 to 1008, status
 * values 0, 1 and -1, and small kind numbers.
 */
using System;

namespace Caldevan.Data.SqlClient.Connector
{
	internal struct StatusCodes
	{
		internal const int CodeAuthFailed = 1007;

		internal const int CodeAuthRequired = 1008;

		internal const int CodeUnknownError = 1000;

		internal const int CodeBadParam = 1001;

		internal const int CodeBadCursor = 1002;

		internal const int CodeNotUpdatable = 1003;

		internal const int CodeInvalidCol = 1004;

		internal const int CodeInvalidType = 1005;

		internal const int StatusOk = 0;

		internal const int StatusWarning = 1;

		internal const int StatusNone = -1;

		/// <summary>
		/// These are static fields, not constants, so they can be reassigned at run time and cannot
		/// be used in constant expressions.
		/// </summary>
		internal static int MinInt = System.Int32.MinValue;

		internal static int MaxInt = System.Int32.MaxValue;

		internal static short DefaultKind = 3;

		internal static short KindZero = 0;

		internal static short KindOne = 1;

		internal static short KindTwo = 2;

		internal static short KindFour = 4;

		internal const short MinusThousand = -1000;
	}
}
