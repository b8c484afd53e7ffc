using System;
using System.Linq;

namespace brabevex.I2cApi.DotNet
{
    /// <summary>
    /// Block read message whose bytes live in the inherited Data list.
    /// </summary>
    public class SmbMasterMessageBlockRead : SmbMasterMessageCmdBlock
    {
        public override object Clone()
        {
            // The new object's Data list is filled below, so it must already exist after
            // construction.
            SmbMasterMessageBlockRead obj = (new SmbMasterMessageBlockRead());
            obj.Address = this.Address;
            obj.Command = this.Command;
            int i = 0;
            // Guard needed because the do-while body runs once before its test; an empty list
            // copies nothing.
            if ((0 < this.Data.Count))
            {
                do
                {
                    obj.Data.Add(this.Data[i]);
                    i = (i + 1);
                }
                while ((i < this.Data.Count));
            }
            obj.WithPec = this.WithPec;
            return obj;
        }
    }
}
