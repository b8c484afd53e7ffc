/*
 * Groups one combined message's index and its start and stop timestamps with untyped lists of
 * parsed messages and parsed registers, both created empty.
 */
using System.Collections;

namespace brabevex.I2cApi.DotNet
{
  public sealed class IrdTraceRegisterDataContainer
  {
    public int combined_msg_index;
    public ulong start_timestamp;
    public ulong stop_timestamp;

    public ArrayList parsed_msgs;
    public ArrayList parsed_registers;

    public IrdTraceRegisterDataContainer()
    {
      parsed_msgs = new ArrayList();
      parsed_registers = new ArrayList();
    }
  }
}
