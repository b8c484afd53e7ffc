/*
 * Reads IRD files, which are XML register definitions of an I2C device, into IrdDevice objects.
 * Read and ReadHeader set the header-only flag and the current file name, then call ReadBackend.
 * ReadBackend opens the file through CreateXmlTextReader, which reads it as plain text or through
 * TripleDES depending on its leading bytes. It then validates the file against a DTD and hands
 * each element, by name, to a Parse method that reads attributes from the shared m_xml_reader.
 * IrdDeviceVerifier then checks the result, and all errors leave the class as ExceptionIrdReader.
 * State kept in fields is overwritten by each read.
 */
using System;
using System.Collections;          // ArrayList and Hashtable
using System.Globalization;        // CultureInfo
using System.Security.Cryptography;
using System.Xml;                  // reading xml files, validating
using System.IO;                   // file functions
using brabevex.I2cApi.DotNet;         // import our non-CLS compliant definitions

namespace brabevex.I2cApi.DotNet
{
  /// <summary>
  /// This exception is thrown by the I2cApi.DotNet.IrdReader class if any
  /// error occurred while working on IRD files due to mistakes in the IRD file itself.
  /// </summary>
  public class ExceptionIrdReader : Exception
  {
    public ExceptionIrdReader(string msg) : base(msg){}
  }

  /// <summary>
  /// This important class is used to read the IRD files. 
  /// </summary>
  public sealed partial class IrdReader
  {
    /// <summary>
    /// File name of the read in progress; only error messages use it.
    /// </summary>
    private string               m_filename;
    /// <summary>
    /// Validating reader over the current file. The Parse methods take their attributes from its
    /// current element, and error messages take its line number. It stays null until ReadBackend
    /// creates it.
    /// </summary>
    private XmlValidatingReader  m_xml_reader;
    /// <summary>
    /// Checks a fully parsed IrdDevice. Its ExceptionIrdDeviceVerification is rewrapped by Read and
    /// ReadHeader.
    /// </summary>
    private IrdDeviceVerifier    m_ird_device_verifier;
    private CultureInfo          m_culture;
    /// <summary>
    /// When true, ReadBackend leaves its loop at the end tag of the header element, so later
    /// elements are never parsed.
    /// </summary>
    private bool                 m_header_only;
    /// <summary>
    /// Underlying FileStream of an encrypted file, which ReadBackend closes after the read; plain
    /// files leave it null.
    /// </summary>
    private FileStream           m_raw_fs;

    // constructor and 'public functions'
    //
    public  IrdReader()
    {
      // One verifier serves every read done by this reader instance.
      m_ird_device_verifier = new IrdDeviceVerifier();
      m_culture = new CultureInfo("en-GB");
    }
    /// <summary>
    /// This function reads an XML file and interpretes its content. The content 
    /// has to be an I2C device register difinition. 
    /// The IRD file is opened, read, and interpreted. 
    /// </summary>
    /// <param name="filename">
    /// Path and filename of the IRD file to be interpreted.
    /// </param>
    /// <param name="crypt_key">
    /// Encryption key to decrypt the contents of the IRD file.
    /// It is required if the IRD file is encrypted and must have
    /// a length of 24 byte.
    /// </param>
    /// <returns>An I2cApi.DotNet.IrdDevice object containing all locigal information of this IRD file.</returns>
    public IrdDevice Read(string filename, byte[] crypt_key) 
    {
      IrdDevice ic_def;
      
      try
      {
        // False means the loop runs to the end of the document, so registers, types and values are
        // collected as well as header data.
        m_header_only = false;
        m_filename    = filename;
        ic_def = ReadBackend(filename, crypt_key);
        // Verification runs only after parsing has finished, on the complete IrdDevice.
        m_ird_device_verifier.Verify(ic_def);
        filename = null;
      }
      catch(ExceptionIrdReader)
      {
        // Rethrown unchanged, so messages that already name the file and line are not wrapped a
        // second time.
        throw;
      }
      catch(ExceptionIrdDeviceVerification e)
      {
        // Prefixes the verifier's message with the file name, without a line number, because the
        // reader has already passed the end of the document.
        throw CreateStandardException(e);
      }
      catch(System.IO.FileNotFoundException e)
      {
        // translating .NET exception into a more understandable ExceptionIrdReader
        ExceptionIrdReader new_e = new ExceptionIrdReader(e.Message);
        // Only the .NET message is kept, with no IRD-file prefix, because no line position exists
        // yet.
        throw new_e;
      }
      catch(System.Exception e)
      {
        // Catch clauses are tried in order, so this one only gets what the earlier clauses leave,
        // such as XML or decryption errors.
        throw CreateStandardException(e.Message);
      }

      return ic_def;
    }

    /// <summary>
    /// This function is the same as Read, but it reads out the header only.
    /// </summary>
    public IrdDevice ReadHeader(string filename, byte[] crypt_key)
    {
      IrdDevice ic_def;
      
      try
      {
        // Elements after the header's end tag are skipped, yet the partial result still goes
        // through the same verifier.
        m_header_only = true;
        m_filename    = filename;
        ic_def = ReadBackend(filename, crypt_key);
        m_ird_device_verifier.Verify(ic_def);
        m_filename = null;
      }
      catch(ExceptionIrdReader)
      {
        throw;
      }
      catch(ExceptionIrdDeviceVerification e)
      {
        // Same translation as in Read: the verifier's message gets the file name in front of it.
        throw CreateStandardException(e);
      }
      catch(System.IO.FileNotFoundException e)
      {
        // translating .NET exception into a more understandable ExceptionIrdReader
        ExceptionIrdReader new_e = new ExceptionIrdReader(e.Message);
        throw new_e;
      }
      catch(System.Exception e)
      {
        throw CreateStandardException(e.Message);
      }
      
      return ic_def;
    }
    
    /// <summary>
    /// Builds one IrdDevice in a single forward pass over the document. Start elements fill fields
    /// or add entries, and a value element becomes the target of the type and source elements that
    /// follow it.
    /// </summary>
    private IrdDevice ReadBackend(string filename, byte[] crypt_key)
    {
      IrdDevice       ic_def   = new IrdDevice();
      IrdDevice.Value val      = null;
      IrdResolver     resolver = new IrdResolver();

      // Cleared first so that, if opening the file fails, CreateStandardException finds null and
      // reports the bare message instead of a line number from the previous file.
      m_xml_reader = null;
      // This call is outside the try block, so its exceptions skip the finally below, which would
      // otherwise call Close on an unassigned reader.
      XmlTextReader xml_text_reader = CreateXmlTextReader(filename, crypt_key);

      try
      {
        // validating against ird.dtd, which IrdResolver serves from the resources
        xml_text_reader.XmlResolver = resolver;
        // The resolver is set on both the text reader and the validating reader, so the DTD
        // reference is resolved through IrdResolver.
        m_xml_reader = new XmlValidatingReader(xml_text_reader);
        m_xml_reader.ValidationType = ValidationType.DTD;
        m_xml_reader.XmlResolver = resolver;

        // Read also validates each node as it goes, and a DTD violation throws here. The exception
        // then reaches the generic catch with the current line number.
        while(m_xml_reader.Read())
        {
          // End tags carry no data. The only one that matters is the header end tag in header-only
          // mode.
          if(m_xml_reader.NodeType == XmlNodeType.EndElement)
          {
            if(m_header_only && string.Compare(m_xml_reader.Name, "header") == 0)
              break;

            continue;
          }

          // Text, comments, whitespace and declarations are skipped, and only start elements are
          // dispatched. Element names not listed below are ignored.
          if(m_xml_reader.NodeType != XmlNodeType.Element)
            continue;

          switch(m_xml_reader.Name)
          {
            // ReadString returns the element's text content and moves the reader past it.
            case "manufacturer":      ic_def.manufacturer = m_xml_reader.ReadString();           break;
            case "name":              ic_def.name         = m_xml_reader.ReadString();           break;
            case "description":       ic_def.description  = m_xml_reader.ReadString();           break;
            case "device_type":       ic_def.device_type  = m_xml_reader.ReadString();           break;
            // Each i2c_address element adds one address; duplicates are kept.
            case "i2c_address":       ic_def.i2c_addresses.Add(ParseI2cAddress());               break;
            case "i2c_address_range": ic_def.i2c_address_ranges.Add(ParseI2cAddressRange());     break;
            case "bus_type":          ParseBusType(ic_def);                                      break;
            case "sub_addr":          ParseSubAddr(ic_def);                                      break;
            case "sub_addr_auto_inc": ParseSubAddrAutoInc(ic_def);                               break;
            case "busy_signal":       ParseBusySignal(ic_def);                                   break;
            case "register":
            {
              IrdDevice.Register register = ParseRegister();
              // Hashtable.Add throws ArgumentException on a register id that already exists. The
              // generic catch below reports it with the current line number.
              ic_def.registers.Add(register.id, register);
              break;
            }
            case "ascii":
            {
              IrdDevice.Type type = ParseTypeAscii();
              // The ascii, string and array types share one table keyed by id, so the same id
              // cannot be used by two types, even of different kinds.
              ic_def.types.Add(type.id, type);
              break;
            }
            case "string":
            {
              IrdDevice.Type type = ParseTypeString();
              ic_def.types.Add(type.id, type);
              break;
            }
            case "array":
            {
              IrdDevice.Type type = ParseTypeArray();
              ic_def.types.Add(type.id, type);
              break;
            }
            // val keeps the most recent value element. The type and source elements that follow
            // attach to it until the next value element replaces it.
            case "value":             val = ParseValue(); ic_def.values.Add(val);                break;
            // Before any value element, val is null and ParseValueType throws its own message.
            case "type":              ParseValueType(val);                                       break;
            // A source element seen before any value element dereferences a null val. The
            // resulting exception is reported through the generic catch.
            case "source":            val.sources.Add(ParseValueSource());                       break;
          }
        }
      }
      catch(ExceptionIrdReader)
      {
        // Parse errors already carry the file name and line, so they pass through unchanged.
        throw;
      }
      catch(System.Exception e)
      {
        // translated here, while m_xml_reader still knows the line
        throw CreateStandardException(e.Message);
      }
      finally
      {
        // Closing the XmlTextReader also closes the stream it reads from. For encrypted files the
        // raw FileStream kept in m_raw_fs is closed as well.
        xml_text_reader.Close();

        if(m_raw_fs != null)
          m_raw_fs.Close();
      }

      return ic_def;
    }

    // converting string representation of 0x with base 16
    // or base 10 to uint32
    private uint Str2UInt32(string str)
    {
      // An empty attribute is rejected here with a FormatException, which ReadBackend reports with
      // the line number.
      if(string.Compare(str, "") == 0)
        throw new FormatException("Could not find any parsable digits.");
      
      // Only a lowercase "0x" prefix at the very start selects base 16. For example, "0x1F" gives
      // 31 and "31" gives 31. "0X1F" goes to base 10 and throws FormatException, and "-1" throws
      // OverflowException.
      if(str.IndexOf("0x") == 0)
        return Convert.ToUInt32(str.Substring(2, str.Length-2), 16);

      return Convert.ToUInt32(str, 10);
    }
    
    // converting string representation of 0x with base 16
    // or base 10 to int32
    private int Str2Int32(string str)
    {
      if(string.Compare(str, "") == 0)
        throw new FormatException("Could not find any parsable digits.");
      
      // Base 16 conversion reads the digits as a 32-bit two's-complement pattern, so "0xFFFFFFFF"
      // gives -1, while "-1" in base 10 also gives -1.
      if(str.IndexOf("0x") == 0)
        return Convert.ToInt32(str.Substring(2, str.Length-2), 16);

      return Convert.ToInt32(str, 10);
    }

    /// <summary>
    /// Builds its message from the current element's name and line, so it may only be called while
    /// m_xml_reader is positioned on the element that lacks the attribute.
    /// </summary>
    private ExceptionIrdReader CreateMissingAttributeException(string attribute)
    {
      return new ExceptionIrdReader(
               "The IRD file \"" + m_filename +
               "\" contains an error in line " +
               Convert.ToString(m_xml_reader.LineNumber) +
               ".The <" + m_xml_reader.Name + 
               "> element does not contain the \"" + attribute +
               "\" attribute.");
    }

    private ExceptionIrdReader CreateStandardException(ExceptionIrdDeviceVerification ex)
    {
      return new ExceptionIrdReader("The IRD file \"" + m_filename + "\" contains an error. " + ex.Message);
    }
    
    /// <summary>
    /// Prefixes a message with the file name and current line when the reader exists. When it does
    /// not, for example because the file could not be opened, the message is used as it is.
    /// </summary>
    private ExceptionIrdReader CreateStandardException(string msg) 
    {
      string final_msg;
      
      // This is a trick, because m_xml_reader might not already exist ...
      if(m_xml_reader == null)
      {
        final_msg = msg;
      }
      else
      {
        final_msg = "The IRD file \"" + m_filename + 
                     "\" contains an error in line " + 
                     Convert.ToString(m_xml_reader.LineNumber) + 
                     ". " + msg;
      }

      return new ExceptionIrdReader(final_msg);
    }

    // function parsing one line, creating an object of type I2cAddress
    private I2cAddress ParseI2cAddress()
    {
      // A missing address attribute is an error, while a missing ten_bit attribute defaults to a
      // 7-bit address.
      string attr = m_xml_reader.GetAttribute("address");
      
      if(attr == null)
        throw CreateMissingAttributeException("address");
      
      uint addr = Str2UInt32(attr);
      
      attr = m_xml_reader.GetAttribute("ten_bit");
      
      bool ten_bit;
      
      if(attr == null)
        ten_bit = false;
      else
        ten_bit = ( string.Compare(attr, "true") == 0 );
        
      // The value is parsed as 32 bits and then cast to ushort, which keeps only the low 16 bits:
      // 0x10050 becomes 0x0050.
      return new I2cAddress((ushort)addr, ten_bit);
    }

    // function parsing one line, creating an object of type I2cAddressRange
    private I2cAddressRange ParseI2cAddressRange()
    {
      // Start and stop addresses are parsed independently, each with its own ten-bit flag that
      // defaults to false.
      string attr = m_xml_reader.GetAttribute("start_address");

      if(attr == null)
        throw CreateMissingAttributeException("start_address");

      uint start_addr = Str2UInt32(attr);

      bool start_ten_bit;
      string str = m_xml_reader.GetAttribute("start_ten_bit");

      if(str == null)
        start_ten_bit = false;
      else
        start_ten_bit = ( string.Compare(str, "true") == 0 );
      
      attr = m_xml_reader.GetAttribute("stop_address");

      if(attr == null)
        throw CreateMissingAttributeException("stop_address");

      uint stop_addr = Str2UInt32(attr);

      attr = m_xml_reader.GetAttribute("stop_ten_bit");
      
      bool stop_ten_bit;
      
      if(attr == null)
        stop_ten_bit = false;
      else
        stop_ten_bit = ( string.Compare(attr, "true") == 0 );

      // The casts keep the low 16 bits of each address.
      return new I2cAddressRange(
                   new I2cAddress((ushort)start_addr, start_ten_bit),
                   new I2cAddress((ushort)stop_addr,  stop_ten_bit));
    }

    // function parsing one line/element, set values in received object of type ic_def
    private void ParseSubAddr(IrdDevice ic_def)
    {
      string attr = m_xml_reader.GetAttribute("width");
      
      if(attr == null)
        throw CreateMissingAttributeException("width");
        
      // A width other than "byte" or "word" leaves sub_addr_width at the value IrdDevice starts
      // with.
      if(string.Compare(attr, "byte") == 0)
        ic_def.sub_addr_width = 1;
      else if(string.Compare(attr, "word") == 0)
        ic_def.sub_addr_width = 2;
          
      attr = m_xml_reader.GetAttribute("byte_ordering");
      
      if(attr != null)
      {
        // The width is resolved before this check, so byte_ordering is accepted only with a width
        // of two or more bytes, wherever the attribute sits in the element.
        if(ic_def.sub_addr_width < 2)
          throw CreateStandardException("The <sub_addr> element is not allowed to contain the \"byte_ordering\" "
                                        + "attribute with this \"width\".");
        
        // Any value other than "big" selects little endian.
        if(string.Compare(attr, "big") == 0)
          ic_def.sub_addr_byte_ordering = IrdDevice.ByteOrdering.BIG_ENDIAN;
        else
          ic_def.sub_addr_byte_ordering = IrdDevice.ByteOrdering.LITTLE_ENDIAN;
      }
    }

    // function parsing one line/element, set values in received object of type ic_def
    private void ParseSubAddrAutoInc(IrdDevice ic_def)
    {
      string attr = m_xml_reader.GetAttribute("inc");
      
      if(attr == null)
        throw CreateMissingAttributeException("inc");

      // Only the exact string "true" enables auto-increment.
      if(string.Compare(attr, "true") == 0)
        ic_def.auto_increment = true;
      else
        ic_def.auto_increment = false;
    }        
          
    // function parsing one line/element, set values in received object of type ic_def
    private void ParseBusType(IrdDevice ic_def)
    {
      string attr = m_xml_reader.GetAttribute("type");
      
      if(attr == null)
        throw CreateMissingAttributeException("type");

      // Any type other than "i2c" selects SMBus.
      if(string.Compare(attr, "i2c") == 0)
        ic_def.bus_type = IrdDevice.BusType.I2C;
      else 
        ic_def.bus_type = IrdDevice.BusType.SMB;
        
      attr = m_xml_reader.GetAttribute("pec");
      
      if(attr == null)
      {
        // Without a pec attribute, PEC support is off for either bus type.
        ic_def.pec_support = false;
        return;
      }

      // A pec attribute, even "false", is refused on an I2C bus.
      if(ic_def.bus_type == IrdDevice.BusType.I2C)
        throw CreateStandardException("The <bus_type> element is not allowed to contain the \"pec\" "
                                      + "attribute with this \"type\".");

      if(string.Compare(attr, "true") == 0)
        ic_def.pec_support = true;
      else
        ic_def.pec_support = false;
    }
    
    // function parsing one line/element, set values in received object of type ic_def
    private void ParseBusySignal(IrdDevice ic_def)
    {
      string attr = m_xml_reader.GetAttribute("method");
      
      if(attr == null)
        throw CreateMissingAttributeException("method");
      
      // Any method other than "none" selects NACK signalling.
      if(string.Compare(attr, "none") == 0)
        ic_def.busy_signal = IrdDevice.BusySignal.NONE;
      else
        ic_def.busy_signal = IrdDevice.BusySignal.NACK;
    }

    // function parsing one line/element, creating a new object of type IrdDevice.Register
    private IrdDevice.Register ParseRegister()
    {
      // Reads all attributes first, then checks the combination allowed for the parsed format in
      // the switch below.
      IrdDevice.Register register = new IrdDevice.Register();
      string attr = m_xml_reader.GetAttribute("id");
      
      if(attr == null)
        throw CreateMissingAttributeException("id");
        
      register.id = attr;
      
      attr = m_xml_reader.GetAttribute("sub_addr_read");

      if(attr == null)
        register.sub_addr_read_available = false;
      else
      {
        // Read and write sub-addresses are optional on their own; the *_available flags record
        // whether each one was present.
        register.sub_addr_read           = Str2UInt32(attr);
        register.sub_addr_read_available = true;
      }

      attr = m_xml_reader.GetAttribute("sub_addr_write");
      
      if(attr == null)
        register.sub_addr_write_available = false;
      else
      {
        register.sub_addr_write           = Str2UInt32(attr);
        register.sub_addr_write_available = true;
      }
      
      attr = m_xml_reader.GetAttribute("name");
      
      if(attr != null)
        register.name = attr;

      attr = m_xml_reader.GetAttribute("format");
      
      if(attr == null)
        throw CreateMissingAttributeException("format");

      // A format string not in this chain leaves register.format at the value IrdDevice.Register
      // starts with.
      if(string.Compare(attr, "quick_cmd") == 0)
        register.format = IrdDevice.Register.Format.QUICK_CMD;
      else if(string.Compare(attr, "empty") == 0)
        register.format = IrdDevice.Register.Format.EMPTY;
      else if(string.Compare(attr, "send_receive_byte") == 0)
        register.format = IrdDevice.Register.Format.SEND_RECV_BYTE;
      else if(string.Compare(attr, "byte") == 0)
        register.format = IrdDevice.Register.Format.BYTE;
      else if(string.Compare(attr, "word") == 0)
        register.format = IrdDevice.Register.Format.WORD;
      else if(string.Compare(attr, "dword") == 0)
        register.format = IrdDevice.Register.Format.DWORD;
      else if(string.Compare(attr, "smb_block") == 0)
        register.format = IrdDevice.Register.Format.SMB_BLOCK;
      else if(string.Compare(attr, "block") == 0)
        register.format = IrdDevice.Register.Format.BLOCK;
        
      attr = m_xml_reader.GetAttribute("por");
      
      if(attr == null)
        register.por_available = false;
      else
      {
        // The power-on value is optional for now; some formats refuse it below.
        register.por = Str2UInt32(attr);
        register.por_available = true;
      }

      // Quick commands and send/receive byte take no sub-address. An empty register needs a write
      // sub-address and no por. Byte, word and dword need at least one sub-address. Block formats
      // need at least one sub-address and refuse por.
      switch(register.format)
      {
        case IrdDevice.Register.Format.QUICK_CMD:
        case IrdDevice.Register.Format.SEND_RECV_BYTE:
        {
          if(register.sub_addr_read_available == true 
             || register.sub_addr_write_available == true)
            throw CreateStandardException("The <register> element is not allowed to contain neither the "
              + "\"sub_addr_read\" nor \"sub_addr_write\" attribute with this \"format\".");

          break;
        }
        case IrdDevice.Register.Format.EMPTY:
        {
          if(register.por_available == true)
            throw CreateStandardException("The <register> element is not allowed to contain the "
              + "\"por\" attribute in combination with this \"format\".");
              
          // Reported as a missing attribute of the register element, because the reader is still
          // positioned on it.
          if(register.sub_addr_write_available == false)
            throw CreateMissingAttributeException("sub_addr_write");

          break;
        }
        case IrdDevice.Register.Format.BYTE:
        case IrdDevice.Register.Format.WORD:
        case IrdDevice.Register.Format.DWORD:
        {
          if(register.sub_addr_read_available == false 
              && register.sub_addr_write_available == false)
            throw CreateStandardException("The <register> element does not contain neither "
              + "the \"sub_addr_read\" nor the \"sub_addr_write\" attribute.");

          break;
        }
        case IrdDevice.Register.Format.SMB_BLOCK:
        case IrdDevice.Register.Format.BLOCK:
        {
          if(register.por_available == true)
            throw CreateStandardException("The <register> element is not allowed to contain the "
              + "\"por\" attribute in combination with this \"format\".");

          if(register.sub_addr_read_available == false 
              && register.sub_addr_write_available == false)
            throw CreateStandardException("The <register> element does not contain neither the "
              + "\"sub_addr_read\" nor the \"sub_addr_write\" attribute.");
          break;
        }
      }
      return register;
    }

    // function parsing one line/element, creating object of type IrdDevice.TypeAscii
    private IrdDevice.TypeAscii ParseTypeAscii()
    {
      // An ascii type has an id and nothing else.
      IrdDevice.TypeAscii ascii = new IrdDevice.TypeAscii();
      string attr;

      attr = m_xml_reader.GetAttribute("id");
      
      if(attr == null)
        throw CreateMissingAttributeException("id");

      ascii.id = attr;

      return ascii;
    }

    // function parsing one line/element, creating object of type IrdDevice.TypeString
    private IrdDevice.TypeString ParseTypeString()
    {
      IrdDevice.TypeString str = new IrdDevice.TypeString();
      string attr;

      attr = m_xml_reader.GetAttribute("id");
      
      if(attr == null)
        throw CreateMissingAttributeException("id");

      str.id = attr;

      attr = m_xml_reader.GetAttribute("max_length");
      
      if(attr == null)
        throw CreateMissingAttributeException("max_length");

      // The max_length must be non-negative, because Str2UInt32 fails on a negative number.
      str.max_length = Str2UInt32(attr);

      attr = m_xml_reader.GetAttribute("allowed_ascii");
      
      if(attr == null)
        throw CreateMissingAttributeException("allowed_ascii");

      // The set of allowed characters is stored as written, without interpretation.
      str.allowed_ascii = attr;

      return str;
    }

    // function parsing one line/element, creating object of type IrdDevice.TypeArray
    private IrdDevice.TypeArray ParseTypeArray()
    {
      IrdDevice.TypeArray array = new IrdDevice.TypeArray();
      string attr;

      attr = m_xml_reader.GetAttribute("id");
      
      if(attr == null)
        throw CreateMissingAttributeException("id");

      array.id = attr;

      attr = m_xml_reader.GetAttribute("length");
      
      if(attr == null)
        throw CreateMissingAttributeException("length");

      array.length = Str2UInt32(attr);
      
      return array;
    }

    // function parsing one line/element, creating object of type IrdDevice.Value
    private IrdDevice.Value ParseValue()
    {
      IrdDevice.Value val = new IrdDevice.Value();
      string attr;

      attr = m_xml_reader.GetAttribute("name");
      
      if(attr == null)
        throw CreateMissingAttributeException("name");

      val.name = attr;
      
      attr = m_xml_reader.GetAttribute("direction");
      
      // A missing or unknown direction gives read-write; only "ro" and "wo" restrict it.
      if(attr == null)
        val.direction = IrdDevice.Value.Direction.READ_WRITE;
      else if(string.Compare(attr, "ro") == 0)
        val.direction = IrdDevice.Value.Direction.READ_ONLY;
      else if(string.Compare(attr, "wo") == 0)
        val.direction = IrdDevice.Value.Direction.WRITE_ONLY;
      else
        val.direction = IrdDevice.Value.Direction.READ_WRITE;

      return val;
    }

    // function parsing one line/element, and setting values in received object of type IrdDevice.Value
    private void ParseValueType(IrdDevice.Value val)
    {
      string attr;
      
      // Throws when no value element has come before this type element.
      if(val == null)
        throw CreateStandardException("The <type> element has to be used in a <value> element.");
      
      attr = m_xml_reader.GetAttribute("name");

      if(attr == null)
        throw CreateMissingAttributeException("name");

      val.type_name = attr;

      attr = m_xml_reader.GetAttribute("offset");
      
      // The offset may be negative and defaults to 0 when absent.
      if(attr != null)
        val.offset = Str2Int32(attr);
      else
        val.offset = 0;

      attr = m_xml_reader.GetAttribute("unit");

      if(attr != null)
        val.unit = attr;

      attr = m_xml_reader.GetAttribute("element_width");
      
      if(attr != null)
      {
        // The result is cast to byte before the range check, so "-1" becomes 255 and is refused. A
        // missing attribute gives the default width of 8.
        val.element_width = (byte)Str2Int32(attr);

        if(val.element_width > 8)
          throw CreateStandardException("The value of the \"element_width\" attribute in the <type> element is larger than 8.");
      }
      else
        val.element_width = 8;
        
      attr = m_xml_reader.GetAttribute("bcd");
      
      // Only the exact string "true" sets the flag; anything else, or no attribute, gives false.
      if(attr == null)
        val.bcd = false;
      else if(string.Compare(attr, "true") == 0)
        val.bcd = true;
      else
        val.bcd = false;
        
      attr = m_xml_reader.GetAttribute("signed");
      
      if(attr == null)
        val.signed_value = false;
      else if(string.Compare(attr, "true") == 0)
        val.signed_value = true;
      else
        val.signed_value = false;
    }

    // function parsing one line/element, creating object of type IrdDevice.Value.Source
    private IrdDevice.Value.Source ParseValueSource()
    {
      IrdDevice.Value.Source source = new IrdDevice.Value.Source();
      string[] names = { "reg", "start_byte", "start_bit", "stop_byte", "stop_bit" };
      string[] attr  = new string[names.Length];

      // All five attributes are checked for presence before any of them is converted. The first
      // missing one in list order is the one reported.
      for(int k = 0; k < names.Length; k++)
      {
        attr[k] = m_xml_reader.GetAttribute(names[k]);

        if(attr[k] == null)
          throw CreateMissingAttributeException(names[k]);
      }

      source.reg        = attr[0];
      // The byte and bit positions are parsed as unsigned, so a negative position fails with
      // OverflowException.
      source.start_byte = Str2UInt32(attr[1]);
      source.start_bit  = Str2UInt32(attr[2]);
      source.stop_byte  = Str2UInt32(attr[3]);
      source.stop_bit   = Str2UInt32(attr[4]);

      return source;
    }

    /// <summary>
    /// Chooses between a plain and a decrypting XmlTextReader by comparing the file's leading bytes
    /// with CHK.
    /// </summary>
    private XmlTextReader CreateXmlTextReader(string filename, byte[] crypt_key)
    {
      // Default initialization vector - has to be equal to the one used for encrypting.
      byte[] defaultIV = { 0x32, 0x67, 0x22, 0x93, 0x33, 0x76, 0x59, 0x56 };

      // Check whether the file is encrypted or not ...
      byte[] CHK = {0x49, 0x52, 0x44, 0x5F, 0x56, 0x31};
      byte[] CHK_file = new byte[CHK.Length];
      CHK_file.Initialize();

      // The stream is closed on the plain path and on each key error. On the encrypted path it is
      // handed to m_raw_fs.
      FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
      fs.Read(CHK_file, 0, CHK_file.Length);

      // If any of the first three bytes differs from CHK, the file is treated as plain XML.
      for(int k = 0; k < 3; k++)
        if( CHK_file[k] != CHK[k] )
        {
          // raw file read from file (not crypted)
          fs.Close();
          m_raw_fs = null;
          // The plain reader opens the file again by name, so parsing starts at the first byte and
          // not after the bytes read for the check.
          return new XmlTextReader(filename);
        }

      // Now that it is sure that this is an encrypted file ...
      if(crypt_key == null)
      {
        fs.Close();
        // Thrown as ExceptionIrdReader before m_xml_reader exists, so Read passes it on without a
        // file or line prefix.
        throw new ExceptionIrdReader("This IRD file is encrypted. Please specify a decryption key.");
      }

      // TripleDES uses a 24-byte key here; any other length is refused before the algorithm is
      // configured.
      if(crypt_key.Length != 24)
      {
        fs.Close();
        throw new ExceptionIrdReader("The decryption key must have a length of 24 bytes.");
      }
      
      // TripleDES.Create uses its default CBC mode and PKCS7 padding. Together with the fixed IV,
      // these have to match the settings that encrypted the file.
      TripleDES des = TripleDES.Create();

      des.Key = crypt_key;
      des.IV = defaultIV;
        
      // The CryptoStream reads fs from its current position, which lies after the bytes consumed
      // by the check, so those marker bytes are not decrypted.
      CryptoStream cs = new CryptoStream(fs, des.CreateDecryptor(), CryptoStreamMode.Read);
      // the decryptor keeps its own key and vector
      des.Clear();
        
      // cs is used by the caller to call Close() on ...
      m_raw_fs = fs;
      // The XmlTextReader reads the decrypted bytes through the CryptoStream.
      return new XmlTextReader(cs);
    }
  }
}
