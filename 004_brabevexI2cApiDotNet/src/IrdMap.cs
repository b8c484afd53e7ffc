using System;
using System.Collections;          // ArrayList and Hashtable
using System.Globalization;        // CultureInfo
using System.Runtime.Serialization;// Serialization fct. and attributes
using System.Runtime.InteropServices; // to ensure correct types in C functions
using System.IO;
using System.Threading;            // Monitor
using brabevex.I2cApi.DotNet;         // import our non-CLS compliant definitions

namespace brabevex.I2cApi.DotNet
{
  /// <summary>
  /// This class contains all methods to manage the IrdMap.
  /// </summary>
  public sealed partial class IrdMap
  {
    // Security:
    // All public functions are designed in a thread safe way.
    // All non-public functions are not thread safe and
    // it is the caller's responsibility to serialize 
    // the execution.

    private IrdMap.EventHandler m_on_mapping_changed;
    /// <summary>
    /// Key handed to every IrdReader call; encrypted IRD files are refused unless it is exactly 24
    /// bytes long.
    /// </summary>
    private byte[] m_ck;
    /// <summary>
    /// Maps an I2cAddress key to its Entry; keys are clones, so a clone must compare equal to the
    /// original for later lookups to find it.
    /// </summary>
    private Hashtable   m_map;
    private ArrayList   m_dirs;
    /// <summary>
    /// Cached list of the map's keys; null means stale, and every change to m_map resets it so the
    /// next read of I2cAddresses rebuilds it.
    /// </summary>
    private ArrayList   m_i2c_addr;
    /// <summary>
    /// Cleared only while the Serialization setter replays entries, so SetAlias and SetIrdFile do
    /// not raise one event per entry.
    /// </summary>
    private bool        m_send_event;

    /// <summary>
    /// This class represents a simple data structure holding various
    /// information collected from an IRD file.
    /// </summary>
    public sealed class Device
    {
      /// <summary>
      /// File name of IRD file
      /// </summary>
      public string      ird_file;
      /// <summary>
      /// This is an ArrayList of I2cAddress objects 
      /// containing all I2C addresses that are described by this IRD file.
      /// </summary>
      public ArrayList   i2c_addresses;
      /// <summary>
      /// This string contains the manufacturer name of the IC.
      /// </summary>
      public string      manufacturer;
      /// <summary>
      /// This string contains the name of the IC.
      /// </summary>
      public string      name;
      /// <summary>
      /// This string contains a description of the IC.
      /// </summary>
      public string      description;
      /// <summary>
      /// This string contains the type description of the IC.
      /// </summary>
      public string      device_type;
    }

    // Used only by this class to store additional information for an
    // I2C address in the Hashtable.
    private sealed class Entry
    {
      public string     ird_filename;
      public IrdDevice  ird;
      public string     alias;

      /// <summary>
      /// Empty strings rather than null, so the Serialization getter always writes strings; a null
      /// ird means no IRD file is loaded.
      /// </summary>
      public Entry()
      {
        ird_filename = "";
        ird          = null;
        alias        = "";
      }
    }

    /// <summary>
    /// This class can be used to store the whole IrdMap in an independent way.
    /// </summary>
    [Serializable]
    public sealed class SerializationData : SerializationBinder, ISerializable
    {
      public ArrayList m_i2c_addresses;
      public ArrayList m_alias_names;
      public ArrayList m_ird_files;

      /// <summary>
      /// The three key names must match the ones written in GetObjectData.
      /// </summary>
      public SerializationData(SerializationInfo info, StreamingContext context)
      {
        // Attribute names are not used because we support several IrdMap files
        // to use the same SerializationData class by just re-mapping the
        // binder type in the BinaryFormatter class.
        m_i2c_addresses = (ArrayList)info.GetValue("i2c_addresses", typeof(ArrayList));
        m_alias_names   = (ArrayList)info.GetValue("alias_names",   typeof(ArrayList));
        m_ird_files     = (ArrayList)info.GetValue("ird_files",     typeof(ArrayList));
      }

      /// <summary>
      /// Lists start empty so the Serialization getter can append to them directly.
      /// </summary>
      public SerializationData()
      {
        m_i2c_addresses = new ArrayList();
        m_alias_names   = new ArrayList();
        m_ird_files     = new ArrayList();
      }

      public void GetObjectData(SerializationInfo info, StreamingContext context)
      {
        // Set binder type here to enable to open different versions of this 
        // class type if ever changed. See also comment in deserialization 
        // constructor.
        info.AssemblyName = "i2capi_dotnet";
        // Attribute names are not used because we support several IrdMap files
        // to use the same SerializationData class by just re-mapping the
        // binder type in the BinaryFormatter class.
        info.AddValue("i2c_addresses", m_i2c_addresses);
        info.AddValue("alias_names",   m_alias_names);
        info.AddValue("ird_files",     m_ird_files);
      }

      // For serialization binding to occur, the type must implement 
      // ISerializable and the single overridden BindToType member of the 
      // SerializationBinder class.
      // BindToType maps different serialization versions of a type. This is 
      // designed to make assembly upgrades simpler. When the Core serializes 
      // an object, an object can be directed to (bound to) the assembly that 
      // originally serialized the object, regardless of whether the assembly 
      // has been upgraded. If this ever becomes necessary just modify this 
      // function here.
      public override Type BindToType(string assembly_name, string type_name)
      {
        // only this type is re-mapped; lists and addresses bind as usual (null)
        return type_name == GetType().FullName ? GetType() : null;
      }
    }

    /// <summary>
    /// This event is triggered if the IrdMap has been changed in any way.
    /// </summary>
    public delegate void EventHandler();

    /// <summary>
    /// Invoking this event means to invoke all methods called with the event. 
    /// </summary>
    public event IrdMap.EventHandler OnMappingChanged
    {
      // Synchronized on an instance member locks this, the same monitor Monitor.Enter(this) uses,
      // so subscribing is serialized with map changes.
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add
      {
        m_on_mapping_changed = (IrdMap.EventHandler)Delegate.Combine(m_on_mapping_changed, value);
      }
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove
      {
        m_on_mapping_changed = (IrdMap.EventHandler)Delegate.Remove(m_on_mapping_changed, value);
      }
    }

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    protected void raise_OnMappingChanged() 
    {
      // Handlers run while this object's monitor is held; since Monitor is reentrant, a handler
      // may call back into the map on the same thread.
      if (m_on_mapping_changed != null)
        m_on_mapping_changed();
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    public IrdMap()
    {
      m_on_mapping_changed = null;
      m_dirs           = new ArrayList();
      m_map            = new Hashtable();
      // decryption key for IRD files (placeholder)
      m_ck             = new byte[24] {
                           0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                           0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                           0x00, 0x00, 0x00, 0x00 };
      // Null so the first read of I2cAddresses builds the key list.
      m_i2c_addr       = null;
      m_send_event     = true;
    }

    /// <summary>
    /// This property can set or get the directories where the IRD files are stored. 
    /// </summary>
    public ArrayList IrdDirectories
    {
      // Every element is checked before the lock is taken, so a non-string element throws and
      // leaves the old list in place. value must not be null.
      set
      {
        // checking for right contents of the ArrayList
        for(int k = 0; k < value.Count; k++)
          if( !(value[k] is string) )
            throw new ExceptionIrdMap("The directory list has to contain only String objects.");

        Monitor.Enter(this);
        try 
        {
          // A shallow copy is stored, so later changes to the caller's list do not reach the map.
          m_dirs = value.Clone() as ArrayList; 
        }
        finally 
        {
          Monitor.Exit(this);
        }
      }
      get
      {
        // Returns the stored list itself, not a copy, and without taking the lock.
        return m_dirs;
      }
    }

    /// <summary>
    /// This function examines the directories which are registered in the IrdMap object
    /// for IRD files. Each IRD file is analyzed and the data is stored in an object of 
    /// type IrdMap.Device. Each object is stored in an ArrayList. 
    /// </summary>
    /// <param name="errors">
    /// If not null this parameter is used to transfer back a list of errors if any occur while reading IRD files.
    /// </param>
    /// <returns>
    /// An ArrayList containing all valid IRD files.
    /// </returns>
    public ArrayList GetIrdFiles(ArrayList errors)
    {
      ArrayList ird_list;
      int  i, k;
      
      // The lock is held across all directory scans, so the directory list cannot change halfway
      // through.
      Monitor.Enter(this);
      try
      {
        ird_list = new ArrayList();
        
        for(k = 0; k < m_dirs.Count; k++)
        {
          // The setter admits only strings, so this cast does not yield null.
          ArrayList tmp_ird_list = GetIrdFilesBackend(m_dirs[k] as string, errors);
          
          for(i = 0; i < tmp_ird_list.Count; i++)
            ird_list.Add(tmp_ird_list[i]);
        }
      }
      finally { Monitor.Exit(this); }
      return ird_list;
    }

    /// <summary>
    /// This function returns the alias name which is assigned to the specific
    /// I2C address.
    /// </summary>
    /// <param name="addr">
    /// The I2C address to look for.
    /// </param>
    public string GetAlias(I2cAddress addr)
    {
      string     ret_alias;
      Entry      entry;
      
      Monitor.Enter(this);
      try 
      {
        // The Hashtable indexer gives null for an unknown key. An entry created only by SetIrdFile
        // has alias "".
        entry = (Entry)m_map[addr] as Entry;
        
        if(entry == null)
          throw new ExceptionIrdMap("There is no alias name for the specified I2C address.");
          
        ret_alias = entry.alias;
      }
      finally
      {
        Monitor.Exit(this);
      }
      return ret_alias;
    }

    /// <summary>
    /// This function assigns an alias name to a specific I2C address.
    /// If there is already an alias assigned to the given I2C address it will be replaced.
    /// </summary>
    /// <param name="addr">
    /// The I2C address to look for.
    /// </param>
    /// <param name="str">
    /// New alias name for given I2C address.
    /// </param>
    public void SetAlias(I2cAddress addr, string str)
    {
      // Always true; comparing it with m_send_event suppresses the event only while the
      // Serialization setter replays entries.
      bool  send_event = true;
      Entry entry;
      
      Monitor.Enter(this);
      try
      {
        // The cache is dropped even when the address already exists.
        m_i2c_addr = null;
        
        if( !m_map.Contains(addr) )
        {
          // There is no entry yet, create one...
          entry = new Entry();
          // The key stored is the clone, while lookups use the caller's object.
          m_map.Add( (I2cAddress)addr.Clone(), entry );
        }
        else
        {
          entry = (Entry)m_map[addr] as Entry;
        }
      
        // str must not be null; the entry exists in the map before this line runs.
        entry.alias = str.Clone() as string;
      }
      finally
      {
        Monitor.Exit(this);
      }
      
      // Raised after the lock is released; raise_OnMappingChanged takes the monitor again itself.
      if(m_send_event == send_event)
        raise_OnMappingChanged();
    }
 
    /// <summary>
    /// This function returns the file name of the IRD file for the specified IC.
    /// </summary>
    /// <param name="addr">The address for the IC</param>
    public string GetIrdFile(I2cAddress addr)
    {
      string      ret_str;
      Entry       entry;
      
      Monitor.Enter(this);
      try 
      {
        entry = (Entry)m_map[addr] as Entry;
        
        if(entry == null)
          throw new ExceptionIrdMap("There is no IRD file for the specified I2C address."); 
          
        ret_str = entry.ird_filename;
      }
      finally
      {
        Monitor.Exit(this);
      }
      
      return ret_str;
    }
    
    /// <summary>
    /// This function assigns an IRD file to the specified I2C address.
    /// If there is already an IRD file assigned to the I2C address it will be replaced.
    /// </summary>
    public void SetIrdFile(I2cAddress addr, string filename)
    {
      bool         send_event = true;
      Entry        entry = null;

      Monitor.Enter(this);
      try
      {
        m_i2c_addr = null;
        
        if(!m_map.Contains(addr))
        {
          // There is no entry yet, create one
          entry = new Entry();
          m_map.Add( (I2cAddress)addr.Clone(), entry );
        }
        else
        {
          entry = (Entry)m_map[addr] as Entry;
        }
        
        entry.ird_filename = (string)filename.Clone();
        entry.ird          = null;

        // An empty filename clears the assignment without reading anything.
        if(string.Compare(entry.ird_filename, "") != 0)
        {
          IrdReader reader = new IrdReader();
          
          // The path is tried as given first. On failure the file is searched by bare name in the
          // registered directories, and a second failure reaches the caller.
          try { entry.ird = reader.Read(entry.ird_filename, m_ck); }
          catch(ExceptionIrdReader)
          {
            // FindIrdFile calls GetIrdFiles, which enters this monitor again; this is reentrant,
            // so it does not deadlock.
            entry.ird_filename = FindIrdFile(entry.ird_filename);
            entry.ird          = reader.Read(entry.ird_filename, m_ck);
          }
        }
      }
      finally
      {
        // On any failure the filename is cleared, so an entry never names a file it could not
        // load. The entry and its alias stay in the map, and no event is raised.
        if(entry.ird == null)
          entry.ird_filename = "";
          
        Monitor.Exit(this);
      }
      
      if(m_send_event == send_event)
        raise_OnMappingChanged();
    }

    /// <summary>
    /// This property returns all I2C addresses which are in use. 
    /// </summary>
    public ArrayList I2cAddresses
    {
      get
      {
        ArrayList i2c_addresses;
        
        Monitor.Enter(this);
        try
        {
          // Rebuilt lazily after any change, in Hashtable enumeration order rather than insertion
          // order. All callers share the same list object.
          if(m_i2c_addr == null)
          {
            m_i2c_addr = new ArrayList();
            
						IDictionaryEnumerator enumerator = (IDictionaryEnumerator)m_map.GetEnumerator();
						while(enumerator.MoveNext())
							m_i2c_addr.Add(enumerator.Key);
          }
          
          i2c_addresses = m_i2c_addr;
        }
        finally
        {
          Monitor.Exit(this);
        }
        
        return i2c_addresses;
      }
    }

    /// <summary>
    /// This function checks whether an I2cAddress is in the list or not. 
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public bool Contains(I2cAddress addr)
    {
      bool b;
      
      Monitor.Enter(this);
      try
      {
        b = m_map.Contains(addr);
      }
      finally
      {
        Monitor.Exit(this);
      }
      
      return b;
    }
    
    /// <summary>
    /// Removes an I2cAddress and all its mappings from the IrdMap.
    /// </summary>
    public void Remove(I2cAddress addr)
    {
      bool send_event = true;
      
      Monitor.Enter(this);
      try
      {
        // Removing an absent address does nothing, but the event is still raised.
        m_map.Remove(addr);
        m_i2c_addr = null;
      }
      finally
      {
        Monitor.Exit(this);
      }

      if(m_send_event == send_event)
        raise_OnMappingChanged();
    }

    /// <summary>
    /// Clears the whole IrdMap.
    /// </summary>
    public void Clear()
    {
      bool send_event = true;
      
      Monitor.Enter(this);
      try
      {
        // Returning from the try still runs the finally, which releases the lock, but skips the
        // event.
        if(m_map.Count > 0)
        {
          m_map.Clear();
          m_i2c_addr = null;
        }
        else
        {
					// there is no address in the hashtable so sending event
					// doesn't make sense.
					return;
        }
      }
      finally
      {
        Monitor.Exit(this);
      }
        
      if(m_send_event == send_event)
        raise_OnMappingChanged();
    }

    /// <summary>
    /// Address property for serialization functionalities.
    /// </summary>
    public SerializationData Serialization 
    { 
      // Keys and entries are copied into three parallel lists in Hashtable order.
      get
      {
        SerializationData ser = new SerializationData();
        
        Monitor.Enter(this);
        try
        {
          IDictionaryEnumerator enumerator = (IDictionaryEnumerator)m_map.GetEnumerator();
          
					enumerator.Reset();
					while(enumerator.MoveNext() == true)
					{
						Entry entry = (Entry)enumerator.Value;

						ser.m_i2c_addresses.Add(enumerator.Key);
						ser.m_alias_names.Add(entry.alias);
						ser.m_ird_files.Add(entry.ird_filename);
					}
				}
				finally
				{
					Monitor.Exit(this);
				}
        
        return ser; 
      }
      set
      {
				int k;
				bool mapping_change = true;
				int old_length;
				
        Monitor.Enter(this);
        
        try
        {
          // Remembered so the event can be skipped when an empty map is replaced by an empty one.
          old_length = m_map.Count;
          
          // lists of unequal length are refused before the map is touched
          if(value.m_i2c_addresses.Count != value.m_alias_names.Count) return;
          if(value.m_i2c_addresses.Count != value.m_ird_files.Count) return;

          // From here on, the old mappings are gone. If a later step throws, the map is left
          // partly rebuilt.
          m_map.Clear();
          m_i2c_addr = null;

          // Restored in the finally block even when an exception escapes.
          m_send_event = false;

          for(k = 0; k < value.m_i2c_addresses.Count; k++)
          {
            I2cAddress i2c_addr = value.m_i2c_addresses[k] as I2cAddress;
            // A row whose address or alias is not of the right type is skipped entirely. A row
            // with no IRD file keeps only its alias.
            if(i2c_addr == null) continue;
            string alias_name = value.m_alias_names[k] as string;
            if(alias_name == null) continue;
            
            SetAlias(i2c_addr, alias_name);
            string ird_file = value.m_ird_files[k] as string;
            if(ird_file == null) continue;
            
            // An unreadable IRD file is ignored, and the entry keeps its alias with an empty
            // filename. Other exceptions abort the rebuild.
            try{ SetIrdFile(i2c_addr, ird_file); }
            catch(ExceptionIrdReader){}
          }
        }
        finally
				{
					m_send_event = true;
          Monitor.Exit(this);
				}

        // mapping_change is always true and m_send_event is true again by now, so the event fires
        // only if the map was non-empty before or after. The early returns above exit before this
        // point.
        if(m_send_event == mapping_change && (old_length > 0 || m_map.Count > 0))
           raise_OnMappingChanged();
      }
    }

    /// <summary>
    /// Not locked itself; callers hold the monitor. Only *.ird files directly in dir are listed.
    /// Only ExceptionIrdReader is collected into errors; directory errors propagate.
    /// </summary>
    private ArrayList GetIrdFilesBackend(string dir, ArrayList errors)
    {
      ArrayList ird_list = new ArrayList();
      IrdReader reader   = new IrdReader();
      string[]  files    = Directory.GetFiles(dir, "*.ird");

      for(int k = 0; k < files.Length; k++)
      {
        IrdDevice ic_def;

        // Reads only the header, so the whole file is not parsed for a listing.
        try { ic_def = reader.ReadHeader(files[k], m_ck); }
        catch(ExceptionIrdReader e)
        {
          if(errors != null)
            errors.Add(e.Message);
          continue;
        }

        Device dev = new Device();
        dev.ird_file      = files[k];
        // Copies the explicit addresses, then appends every address covered by each range, leaving
        // ic_def's list untouched.
        dev.i2c_addresses = (ArrayList)ic_def.i2c_addresses.Clone();
        for(int i = 0; i < ic_def.i2c_address_ranges.Count; i++)
          dev.i2c_addresses.AddRange((ic_def.i2c_address_ranges[i] as I2cAddressRange).I2cAdddressesAsArray);
        dev.manufacturer  = ic_def.manufacturer;
        dev.name          = ic_def.name;
        dev.description   = ic_def.description;
        dev.device_type   = ic_def.device_type;

        ird_list.Add(dev);
      }

      return ird_list;
    }

    /// <summary>
    /// Returns null when the address has an entry but no loaded IRD file, for example one with only
    /// an alias or a failed load.
    /// </summary>
    internal IrdDevice GetIrdDevice(I2cAddress addr)
    {
      IrdDevice ic_def;
      Entry     entry;
      
      Monitor.Enter(this);
      try
      {
        entry = (Entry)m_map[addr] as Entry;

        if(entry == null)
          throw new ExceptionIrdMap("There is no IRD file for the specified I2C address.");
        
        ic_def = entry.ird;
      }
      finally { Monitor.Exit(this); }
      return ic_def;
    }

    // This function returns the filename itself if an error occured.
    private string RemovePath(string filename)
    {
      int k = filename.LastIndexOfAny(new char[] { '\\', '/' });
      
      if(k == -1)
        return filename;
      
      return filename.Substring(k + 1);
    }
    
    // Returns an IRD filename with full path or the filename itself 
    // if no matching IRD file was found.
    private string FindIrdFile(string filename)
    {
      // Reads the header of every IRD file in all directories; read errors are dropped.
      ArrayList ird_files = GetIrdFiles(null);
      string plain_filename = RemovePath(filename);
      
      for(int k = 0; (k < ird_files.Count); k++ )
      {
        Device dev = ird_files[k] as Device;
        
        if( (dev == null) || (string.Compare(RemovePath(dev.ird_file), plain_filename) != 0) )
          continue;
        
        return dev.ird_file;
      }

      return filename;
    }
  }
}
