using System;
using System.Collections;

namespace brabevex.I2cApi.DotNet
{
  //------------------------------------------------------------------------
  // SMBus TRACE PARSER
  //------------------------------------------------------------------------
  internal sealed class IrdTraceRegisterParserSmb
  {
    private ParsedTracerMessageList m_msgs;
    private IrdMap m_ird_map;

    public IrdTraceRegisterParserSmb(ParsedTracerMessageList msgs, IrdMap ird_map, HardwareInfo hwinfo)
    {
      m_msgs = msgs;
      m_ird_map = ird_map;
    }

    public IrdTraceRegisterDataContainer Parse(int combined_msg_index)
    {
      throw new NotImplementedException();
    }
  }
}
