using System;
using System.Linq;

namespace brabevex.I2cApi.DotNet
{
    public partial class SmbMasterMessageBlockWriteRead : SmbMasterMessageCmd
    {
        /// <summary>
        /// Copies both byte lists element by element into the new object's own lists, so no list is
        /// shared.
        /// </summary>
        public override object Clone()
        {
            SmbMasterMessageBlockWriteRead obj = (new SmbMasterMessageBlockWriteRead());
            obj.Address = this.Address;
            obj.Command = this.Command;
            int i = 0;
            int j = 0;
            // Guard needed because the do-while would otherwise read index 0 of an empty list.
            if ((0 < this.DataTx.Count))
            {
                do
                {
                    // j counts the sent bytes; i counts the received bytes below.
                    obj.DataTx.Add(this.DataTx[j]);
                    j = (j + 1);
                }
                while ((j < this.DataTx.Count));
            }

            // Same guard for the received bytes; an empty received list leaves the copy's list
            // empty.
            if ((0 < this.DataRx.Count))
            {
                do
                {
                    obj.DataRx.Add(this.DataRx[i]);
                    i = (i + 1);
                }
                while ((i < this.DataRx.Count));
            }
            obj.WithPec = this.WithPec;
            return obj;
        }

        /// <summary>
        /// Read-only references to the sent and received byte lists; change them through the lists.
        /// </summary>
        public ArrayListByte DataTx
        {
            get { return m_data_tx; }
        }

        public ArrayListByte DataRx
        {
            get { return m_data_rx; }
        }
    }
}
