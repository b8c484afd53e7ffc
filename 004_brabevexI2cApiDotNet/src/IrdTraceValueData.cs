using System;
using System.Collections;

namespace brabevex.I2cApi.DotNet
{
	// ==========================================================================
	/// <summary>
	/// Value information.
	/// </summary>
	public sealed class IrdTraceValueData : IrdTraceValueDataBase
	{
		#region TYPE DEFINITIONS ================================================
		/// <summary>
		/// Empirically derived HC2I transfer direction.
		/// </summary>
		public enum Direction
		{
			/// <summary>
			/// HC2I direction.
			/// </summary>
			DIRECTION_TX,
			/// <summary>
			/// I2C direction.
			/// </summary>
			DIRECTION_RX
		}
		#endregion TYPE DEFINITIONS =============================================


		#region PUBLIC MEMBER VARIABLES =========================================
		/// <summary>
		/// Empirically derived HC2I transfer direction flag.
		/// <p>If available, bit 0 of I2Cstat value is used, otherwise IRD hint is used.</p>
		/// </summary>
		public Direction direction;
		/// <summary>
		/// Resulting value name (derived from IRD information).
		/// </summary>
		public string name;
		/// <summary>
		/// Value data in raw format (UInt32/Decimal).
		/// </summary>
		public System.Object value_raw;
		/// <summary>
		/// Value data in presentable string format (after ConvStr application or simple addition).
		/// </summary>
		public string value_string;
		/// <summary>
		/// Complete value data in presentable string format (after ConvStr application or concatenation).		
		/// </summary>
		public string value_complete;
		/// <summary>
		/// Value range state (in range or out of range).
		/// </summary>
		public bool value_out_of_range;
		/// <summary>
		/// Value data unit.
		/// </summary>
		public string unit;
		/// <summary>
		/// Collection of register indices in the main register list.
		/// <p>Can be zero, if in a combined tracer message no corresponding address step message was available
		/// (start state or address step message error).</p>
		/// </summary>
		public ArrayList registers;
		#endregion PUBLIC MEMBER VARIABLES ======================================


		#region CONSTRUCTOR =====================================================
		/// <summary>
		/// Initializes data structure for IRD information.
		/// </summary>
		public IrdTraceValueData() :
			base(new I2cAddress())
		{
			// Initialized to empty strings rather than null so display code can concatenate
			// without checks.
			name = "";
			value_raw = null;
			value_string = "";
			value_complete = "";
			value_out_of_range = false;
			unit = "";
			// Created empty and filled by the parser; it stays empty when no address step message
			// was available.
			registers = new ArrayList();
		}
		#endregion CONSTRUCTOR ==================================================
	}
}
