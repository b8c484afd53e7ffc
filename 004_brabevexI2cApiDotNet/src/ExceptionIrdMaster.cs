/*
 * Declares ExceptionIrdMaster, an ExceptionMaster subclass whose only constructor passes its
 * message string to the base class.
 */
using System.Collections;          // HashTable
using System.Globalization;        // CultureInfo
using System.IO;                   // I/O functionality
using System.Security.Cryptography;

namespace brabevex.I2cApi.DotNet
{
  public class ExceptionIrdMaster : ExceptionMaster
  {
    public ExceptionIrdMaster(string msg) : base(msg){}
  }
}
