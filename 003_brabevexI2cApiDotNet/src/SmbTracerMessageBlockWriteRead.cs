using System.Windows.Forms;

namespace brabevex.I2cApi.DotNet
{
    public partial class SmbTracerMessageBlockWriteRead : SmbTracerMessageCmd
    {
        /// <summary>
        /// Both the sent and the returned byte lists are cloned so neither is shared with the
        /// source.
        /// </summary>
        public override object Clone()
        {
            SmbTracerMessageBlockWriteRead obj = (new SmbTracerMessageBlockWriteRead());
            obj.command = this.command;
            // Throws if command_name, data or data_result is null.
            obj.command_name = (this.command_name.Clone() as string);
            obj.pec = this.pec;
            obj.data = ((ArrayListByte)(this.data.Clone()));
            obj.data_result = ((ArrayListByte)(this.data_result.Clone()));
            return obj;
        }
        public override SmbTracerMessage.MessageType get_Type()
        {
            // Reported as the block write-block read process call kind.
            return SmbTracerMessage.MessageType.BLOCK_WRITE_READ_PROCESS_CALL;
        }
    }
}
