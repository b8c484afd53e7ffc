using System.Windows.Forms;

namespace brabevex.I2cApi.DotNet
{
    public class SmbTracerMessageBlockWrite : SmbTracerMessageCmdBlock
    {
        /// <summary>
        /// The byte list is cloned so later edits to either message do not change the other.
        /// </summary>
        public override object Clone()
        {
            SmbTracerMessageBlockWrite obj = (new SmbTracerMessageBlockWrite());
            obj.command = this.command;
            // Throws if command_name or data is null.
            obj.command_name = (this.command_name.Clone() as string);
            obj.pec = this.pec;
            obj.data = ((ArrayListByte)(this.data.Clone()));
            return obj;
        }
        public override SmbTracerMessage.MessageType get_Type()
        {
            return SmbTracerMessage.MessageType.BLOCK_WRITE;
        }
    }
}
