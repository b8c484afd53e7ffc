namespace brabevex.I2cApi.DotNet {
using System;
/// <summary>
/// Represents the errors that occur during the execution of .NET wrapper classes.
/// </summary>
public abstract class Exception : System.Exception {
	/// <summary>
	/// Abstract base for every wrapper error, so callers can catch all of them with one handler
	/// apart from System.Exception.
	/// </summary>
	protected Exception(string description) : base(description) {
	}
}

/// <summary>
/// Represents the error that occurs while trying to access an associated object from
/// different threads.
/// </summary>
/// <threading_model name="api"/>
public class ExceptionThreading : Exception {

	/// <summary>
	/// Constructor for internal use and C++ library.
	/// </summary>
	public ExceptionThreading() : base ("A method of " +
	"Board, Tracer, Master, Adc, or Slave has been called from a thread, which has not " +
	"created this object." +
	"Please read the API documentation regarding the usage of threads.") {
	}

}

/// <summary>
/// Represents the error that occurs while trying to use an invalid I2C address range.
/// </summary>
public class ExceptionI2cAddressRange : Exception {
	/// <summary>
	/// Both addresses are formatted through I2cAddress.ToString, so the message shows each one's
	/// width, such as 0x12 (7 bit) .. 0x005 (10 bit).
	/// </summary>
	public ExceptionI2cAddressRange(I2cAddress addr1, I2cAddress addr2) : base(addr1.ToString()
		+ " .. " + addr2.ToString() + " is not a valid I2C address range.") {
	}
}

/// <summary>
/// Represents the error that occurs during the execution of <see cref="Tracer"/> methods.
/// </summary>
public abstract class ExceptionTracer : Exception {

	/// <summary>
	/// Abstract, so only derived tracer errors can be thrown.
	/// </summary>
	protected ExceptionTracer(string description) : base(description) {
	}

}

/// <summary>
/// Represents the error that occurs during the execution of <see cref="Master"/> methods.
/// </summary>
public abstract class ExceptionMaster : Exception {

	protected ExceptionMaster(string description) : base(description) {
	}

}

/// <summary>
/// Represents the error that occurs while accessing A/D converter.
/// </summary>
public abstract class ExceptionAdc : Exception {

	protected ExceptionAdc(string description) : base(description) {
	}

}

/// <summary>
/// Represents the error that occurs while performing memory tracing using Tracii CPUs.
/// </summary>
public abstract class ExceptionTraciiCpu : Exception {

	protected ExceptionTraciiCpu(string description) : base(description) {
	}

}

/// <summary>
/// Represents the error that occurs during the execution of <see cref="TracerMessageList"/>
/// methods.
/// </summary>
public class ExceptionTracerMessageList : Exception {
	public ExceptionTracerMessageList(string description) : base(description) {
	}
}

/// <summary>
/// Represents the error that occurs during the execution of <see cref="TracerMessageListFilter"/>
/// methods.
/// </summary>
public class ExceptionTracerMessageListIo : ExceptionTracerMessageList {
	/// <summary>
	/// Derives from ExceptionTracerMessageList, so handlers for list errors also catch I/O errors.
	/// </summary>
	public ExceptionTracerMessageListIo(string description) : base(description) {
	}
}

/// <summary>
/// Represents the error that occurs while trying to access a non-existing
/// element of the TracerMessageList.
/// </summary>
public class ExceptionTracerMessageListOutOfRange : ExceptionTracerMessageList {
	/// <summary>
	/// Takes no arguments, so the message does not name which argument was out of range.
	/// </summary>
	public ExceptionTracerMessageListOutOfRange() : base("One of " + 
		"the arguments passed to a method of the TracerMessageList is out of range.") {
	}
}

/// <summary>
/// Represents the error that occurs while trying to add instance of a MasterMessage to
/// the MasterMessageList with invalid MasterMessage.data field.
/// </summary>
public class ExceptionMasterMessageListDataType : Exception {
	public ExceptionMasterMessageListDataType() : base("Cannot add the given " +
		"MasterMessage object to the MasterMessageList, because the data " +
		"array of the master message contains objects of a wrong type " +
		"(only \"byte\" is a valid type).") {
	}
}

/// <summary>
/// Represents the error that occurs when trying to access an item in an associated array.
/// </summary>
public class ExceptionItemNotFound : Exception {
	public ExceptionItemNotFound() : base("The specified item has not been found.") {
	}
}

/// <summary>
/// Represents the error that occurs when trying to put items into the list kept internally
/// by the plug-in manager and when trying to extract data from the plug-in.
/// </summary>
public class ExceptionPlugInManagerRegister : Exception {
	public ExceptionPlugInManagerRegister() : base("Failed to register " +
		"the specified plug-in.") {
	}
}

/// <summary>
/// Represents the error that occurs when trying to register a license for the IRD support.
/// </summary>
public class ExceptionIrdLicense : Exception {
	public ExceptionIrdLicense() : base("The hardware does not have " +
		"a license for the IRD support.") {
	}
}
}

namespace brabevex.I2cApi.DotNet {
/// <summary>
/// Represents the error that occurs while using a 10-bit address with the SMBus.
/// </summary>
public class ExceptionSmbI2cAddress : Exception {
	public ExceptionSmbI2cAddress() : base("The SMBus supports 7-bit I2C addresses only.") {
	}
}

/// <summary>
/// Represents the error that occurs during the execution of <see cref="IrdMap"/> methods.
/// </summary>
public class ExceptionIrdMap : Exception {
	public ExceptionIrdMap(string description) : base(description) {
	}
}

/// <summary>
/// Represents the error that occurs when an IRD device refers to a register, type or value that
/// it does not describe.
/// </summary>
public class ExceptionIrdDeviceVerification : Exception {
	public ExceptionIrdDeviceVerification(string description) : base(description) {
	}
}

/// <summary>
/// Represents the error that occurs while opening a board of a type or serial number that is not
/// there.
/// </summary>
public class ExceptionBoardNotFound : Exception {
	public ExceptionBoardNotFound(BoardType board_type, ushort serial_number) : base("No board " +
		"of type " + board_type.ToString() + " with serial number " + serial_number.ToString() +
		" has been found.") {
	}
}

/// <summary>
/// Represents the error that occurs when an SMBus transfer fails: a byte (the address included)
/// is not acknowledged, or the PEC byte read does not match the bytes of the transfer.
/// </summary>
public class ExceptionSmbTransfer : Exception {
	public ExceptionSmbTransfer(string description) : base(description) {
	}
}

/// <summary>
/// Represents the error that occurs while setting a bitrate the board does not support.
/// </summary>
public class ExceptionMasterInvalidBitrate : ExceptionMaster {
	public ExceptionMasterInvalidBitrate() : base("The board does not support this bitrate.") {
	}
}
}
