using System;

namespace brabevex.I2cApi.DotNet
{
	// ==========================================================================
	/// <summary>
	/// Contains a parsed tracer message.
	/// </summary>
	public sealed class ParsedTraceData : ParsedTraceDataBase
	{
		#region TYPE DEFINITIONS ================================================
		/// <summary>
		/// Status of I2C-target container.
		/// </summary>
		public enum I2cAddressStatus
		{
			/// <summary>
			/// No I2C address information for this container.
			/// </summary>
			I2C_ADDRESS_NOT_AVAILABLE,
			/// <summary>
			/// Might be I2C address (according to HC2I), but could also be erroneous I2C->RAW connect.
			/// </summary>
			I2C_ADDRESS_NO_CONFIRMATION,
			/// <summary>
			/// Complete or ten bit address byte NACKed.
			/// </summary>
			I2C_ADDRESS_NACK,
			/// <summary>
			/// Ten bit address NACKed but second address part was ACKed.
			/// </summary>
			I2C_ADDRESS_NACK_10BIT,
			/// <summary>
			/// Complete or ten bit address byte was ACKed.
			/// </summary>
			I2C_ADDRESS_OK
		}
		// -----------------------------------------------------------------------
		/// <summary>
		/// Direction of the parsed tracer message.
		/// </summary>
		public enum DataDirection
		{
			/// <summary>
			/// Target to controller.
			/// </summary>
			DIRECTION_TX,
			/// <summary>
			/// Controller to target.
			/// </summary>
			DIRECTION_RX,
			/// <summary>
			/// Direction unknown. for instance because no start condition occurred before.
			/// </summary>
			DIRECTION_UNKNOWN
		}
		/// <summary>
		/// Used bus speed.
		/// </summary>
		public enum BusSpeed
		{
			/// <summary>
			/// Low speed - 400kbps.
			/// </summary>
			FULL_SPEED,
			/// <summary>
			/// High speed - 3.4Mbps.
			/// </summary>
			HIGH_SPEED,
			/// <summary>
			/// Speed unknown.
			/// </summary>
			UNKNOWN_SPEED
		}
		#endregion TYPE DEFINITIONS =============================================


		#region PUBLIC MEMBER VARIABLES =========================================
		/// <summary>
		/// I2C address object.
		/// </summary>
		public I2cAddress i2c_address;
		/// <summary>
		/// I2C target protocoll status.
		/// </summary>
		public I2cAddressStatus i2c_address_status;
		/// <summary>
		/// Direction of the I2C transfer.
		/// </summary>
		public DataDirection data_direction;
		/// <summary>
		/// flag containing whether a start condition is contained in the transfer (typically at the beginning).
		/// </summary>
		public Boolean start_cond;
		/// <summary>
		/// flag containing whether a stop condition is contained in the transfer (typically at the end).
		/// </summary>
		public Boolean stop_cond;
		/// <summary>
		/// the index of the first data byte (zero if address transfer or error - otherwise one).
		/// </summary>
		public Int32 first_data_byte_index;
		/// <summary>
		/// List of data bytes that are not ACKed.
		/// </summary>
		public ArrayListByte nack_pos;
		/// <summary>
		/// List of data bytes that are transferred in this container.
		/// </summary>
		public ArrayListByte data;
		/// <summary>
		/// I2C bus speed.
		/// </summary>
		public BusSpeed speed;
		#endregion PUBLIC MEMBER VARIABLES ======================================


		#region PUBLIC MEMBER FUNCTIONS =========================================
		/// <summary>
		/// Clones the instance.
		/// </summary>		
		/// <returns>Clone.</returns>
		public override Object Clone()
		{
			ParsedTraceData result = new ParsedTraceData();

			// A deep copy of the address and byte lists, so changes to the clone do not reach the
			// source; it throws if i2c_address or either list is null.
			result.i2c_address = (I2cAddress) this.i2c_address.Clone();
			result.i2c_address_status = this.i2c_address_status;
			result.data_direction = this.data_direction;
			result.start_timestamp = this.start_timestamp;
			result.stop_timestamp = this.stop_timestamp;
			result.start_cond = this.start_cond;
			result.stop_cond = this.stop_cond;
			result.nack_pos = (ArrayListByte) this.nack_pos.Clone();
			result.first_data_byte_index = this.first_data_byte_index;
			result.data = (ArrayListByte) this.data.Clone();
			result.speed = this.speed;

			return(result);
		}

		#region PROPERTIES ======================================================
		/// <summary>
		/// Gets number of acknowledged data bytes in container.
		/// </summary>
		public Int32 NumberOfAckDataBytes
		{
			get
			{
				// The first NACK position equals the count of bytes acknowledged before it, e.g. a
				// NACK at position 2 means two acknowledged bytes; this assumes nack_pos is in
				// ascending order.
				if (nack_pos.Count == 0)
					return(data.Count);
				else
					return(nack_pos[0]);
			}
		}
		#endregion PROPERTIES ===================================================

		#endregion PUBLIC MEMBER FUNCTIONS ======================================
	}
}
