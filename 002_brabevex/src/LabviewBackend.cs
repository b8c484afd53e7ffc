/*
 * Wraps one I2C API board connection and turns the flat parameters of the Labview entry points
 * into calls on it: opening with parallel port selection and a license check, master write/read
 * transfers, ADC captures and bus tracing. The board stays null until Open, and every other member
 * first checks it, so without an open board they return empty results or do nothing instead of
 * throwing. Adc fills a reused sample buffer that AdcScl and AdcSda read afterwards. Tracer(true)
 * must come before TraceData, which hands out parsed trace messages in batches and remembers where
 * the previous batch ended.
 */
using brabevex.I2cApi.DotNet;
using System.Runtime.InteropServices;
using System;

namespace brabevex {
    namespace I2cApiLabview {

        /// <summary>
        /// The actual Labview interface to the I2C master.
        /// </summary>
        sealed partial class LabviewBackend {
            /// <summary>
            /// Null until Open creates it and again after Close; Open reuses an existing instance,
            /// so the network address, port and password only take effect when it is first created.
            /// </summary>
            private Board m_board;
            /// <summary>
            /// One buffer reused by every capture; AdcScl and AdcSda return whatever the latest Adc
            /// call transferred into it.
            /// </summary>
            private AdcData m_adc_data;

            /// <summary>
            /// Raw tracer messages filled by ReceiveMessages; the parsed list and the formatter
            /// below are built on top of it and are replaced together by Tracer.
            /// </summary>
            private TracerMessageList m_tracer_msgs;
            private ParsedTracerMessageList m_tracer_parsed_msgs;
            private FormattedTraceData m_tracer_formatter;
            /// <summary>
            /// Index of the first parsed message that TraceData has not returned yet; Tracer(true)
            /// resets it to 0.
            /// </summary>
            private int m_tracer_pos;

            public LabviewBackend() {
                this.m_board = null;

                this.m_adc_data = new AdcData();
            }

            public void Open(BoardType board_type, UInt16 serial_number, string network_address, UInt16 network_port, string password, LptPort lpt_port) {
                var hi = new HardwareInfo();

                // Open the board then
                if (this.m_board == null) {
                    this.m_board = new Board(network_address, network_port, password);
                }

                // Enable the selected LPT-port.
                switch (lpt_port) {
                    case LptPort.OFF:
                        this.m_board.EnableParallelPort(0, false);
                        this.m_board.EnableParallelPort(1, false);
                        this.m_board.EnableParallelPort(2, false);
                        break;

                    case LptPort.LPT1:
                        this.m_board.EnableParallelPort(0, true);
                        this.m_board.EnableParallelPort(1, false);
                        this.m_board.EnableParallelPort(2, false);
                        break;

                    case LptPort.LPT2:
                        this.m_board.EnableParallelPort(0, false);
                        this.m_board.EnableParallelPort(1, true);
                        this.m_board.EnableParallelPort(2, false);
                        break;

                    case LptPort.LPT3:
                        this.m_board.EnableParallelPort(0, false);
                        this.m_board.EnableParallelPort(1, false);
                        this.m_board.EnableParallelPort(2, true);
                        break;
                }

                // The cast keeps the numeric value, so CONNII = 3 is passed on as API board type
                // 3.
                hi.board_type = (brabevex.I2cApi.DotNet.BoardType)board_type;
                hi.serial_number = serial_number;

                this.m_board.Open(hi);
                // The license is checked only after opening succeeds. On failure the board is
                // closed but m_board is kept, so IsOpen then reports false and a later Open reuses
                // the same object.
                if (!this.m_board.HardwareInfoOfOpenBoard.software_licenses.labview) {
                    this.m_board.Close();
                    throw new LabviewException("This I2C board does not have a Labview license.");
                }
            }

            /// <summary>
            /// The text raised when the board refuses a bitrate: the bitrates it accepts.
            /// </summary>
            private string GetMasterBitrates() {
                // Only built when the board rejects a bitrate; it lists the normal bitrates from
                // GetBitrates(false) and the high speed ones from GetBitrates(true).
                return "Invalid bitrate. The board accepts the bitrates "
                    + String.Join(", ", this.m_board.Master.GetBitrates(false))
                    + " Hz (0 for its default) and the high speed bitrates "
                    + String.Join(", ", this.m_board.Master.GetBitrates(true)) + " Hz.";
            }

            /// <summary>
            /// The tracer list is released before the board. Both fields are set to null, so
            /// calling Close a second time does nothing.
            /// </summary>
            public void Close() {
                if (this.m_tracer_msgs != null) {
                    this.m_tracer_msgs.Dispose();
                    this.m_tracer_msgs = null;
                }
                if (this.m_board != null) {
                    this.m_board.Close();
                    this.m_board.Dispose();
                    this.m_board = null;
                }
            }

            /// <summary>
            /// Returns whether a board is open or not.
            /// </summary>
            public bool IsOpen {
                [return: MarshalAs(UnmanagedType.U1)]
                get {
                    // The null test comes first, so IsOpen reads false rather than throwing before
                    // Open or after Close.
                    return (this.m_board != null) && this.m_board.IsOpen;
                }
            }

            public byte[] Master(
                UInt16 i2c_address,
                [MarshalAs(UnmanagedType.U1)] bool i2c_address_10bit,
                [MarshalAs(UnmanagedType.U1)] bool tx,
                byte[] tx_data,
                [MarshalAs(UnmanagedType.U1)] bool rx,
                UInt32 rx_number_bytes,
                UInt32 bitrate,
                UInt32 bitrate_hs
            ) {
                I2cAddress addr = new I2cAddress(i2c_address, i2c_address_10bit);
                MasterMessageList l = new MasterMessageList();
                ArrayListByte data_1;
                data_1 = new ArrayListByte();

                // Check for valid board.
                if (this.m_board == null) {
                    return new byte[0];
                }

                try {
                    // The normal bitrate is written on every call, while a high speed bitrate of 0
                    // skips the write and leaves the setting from an earlier call in place. Only
                    // an invalid bitrate is translated into a LabviewException; any other error
                    // propagates unchanged.
                    this.m_board.Master.Bitrate = bitrate;
                    if (bitrate_hs != 0) {
                        this.m_board.Master.BitrateHs = bitrate_hs;
                    }
                } catch (ExceptionMasterInvalidBitrate) {
                    throw new LabviewException(this.GetMasterBitrates());
                }


                // Do we want to transmit data ?
                if (tx == true) {
                    // The write message is added before the read message, so with both flags set
                    // one transfer first writes tx_data and then reads from the same address, for
                    // example a register number followed by its contents.
                    data_1.ByteArray = tx_data;
                    MasterMessageTx message_1 = new MasterMessageTx(addr, data_1);
                    l.Add(message_1);
                }


                // Do we want to receive data ?
                MasterMessageRx message_2 = null;
                // The reference is kept because the received bytes are read from this message once
                // TransferData has run.
                if (rx == true) {
                    message_2 = new MasterMessageRx(addr, rx_number_bytes);
                    l.Add(message_2);
                }


                // Transfer data.
                this.m_board.Master.TransferData(l);


                // Return received data, only if we selected receiving bytes.
                if (rx == true) {
                    // For a write-only call the result is an empty array, not null.
                    return message_2.Data.ByteArray;
                } else {
                    byte[] result_rx = new byte[0];
                    result_rx.Initialize();
                    return result_rx;
                }
            }






            /// <summary>
            /// Configures the ADC, starts it and then spins until sampling and the transfer into
            /// m_adc_data have both completed. The calling thread is blocked for the whole capture,
            /// and nothing happens without an open board.
            /// </summary>
            public void Adc(
                Int32 sampling_rate,
                Int32 pretrigger,
                [MarshalAs(UnmanagedType.U1)] bool use_start_as_trigger,
                [MarshalAs(UnmanagedType.U1)] bool use_stop_as_trigger,
                [MarshalAs(UnmanagedType.U1)] bool use_ack_as_trigger,
                [MarshalAs(UnmanagedType.U1)] bool use_nack_as_trigger,
                [MarshalAs(UnmanagedType.U1)] bool use_error_as_trigger,
                [MarshalAs(UnmanagedType.U1)] bool use_testpin1_as_trigger,
                [MarshalAs(UnmanagedType.U1)] bool use_testpin2_as_trigger
            ) {
                // Continue only on valid board.
                if (this.m_board != null) {
                    this.m_board.Adc.SamplingRate = sampling_rate;
                    // The pretrigger argument is ignored when the open board reports uint.MaxValue
                    // as its maximum pretrigger.
                    if (this.m_board.HardwareInfoOfOpenBoard.adc_max_pretrigger != uint.MaxValue) {
                        this.m_board.Adc.PreTrigger = pretrigger;
                    }
                    this.m_board.Adc.UseStartAsTrigger = use_start_as_trigger;
                    this.m_board.Adc.UseStopAsTrigger = use_stop_as_trigger;
                    this.m_board.Adc.UseAckAsTrigger = use_ack_as_trigger;
                    this.m_board.Adc.UseNackAsTrigger = use_nack_as_trigger;
                    this.m_board.Adc.UseErrorAsTrigger = use_error_as_trigger;
                    this.m_board.Adc.UseTestpin1AsTrigger = use_testpin1_as_trigger;
                    this.m_board.Adc.UseTestpin2AsTrigger = use_testpin2_as_trigger;
                    this.m_board.Adc.Start();

                    // Wait until all data has been digitized.
                    while (this.m_board.Adc.SamplingCompleted == false) {
                        // Nothing to do but to wait...
                    }

                    // Get the data from the board.
                    this.m_board.Adc.TransferData(this.m_adc_data);

                    // Wait until data has been transfered.
                    while (this.m_board.Adc.TransmissionCompleted == false) {
                        // Nothing to do but to wait...
                    }
                }
            }

            public byte[] AdcScl {
                get {
                    return this.m_adc_data.data_scl.ByteArray;
                }
            }

            public byte[] AdcSda {
                get {
                    return this.m_adc_data.data_sda.ByteArray;
                }
            }






            /// <summary>
            /// Sets the board's tracing state and disposes any earlier message list. Enabling
            /// builds a fresh list, parser and formatter and restarts numbering at 0, so messages
            /// from an earlier tracing run are never returned; disabling clears all three.
            /// </summary>
            public void Tracer([MarshalAs(UnmanagedType.U1)] bool enabled) {
                // Continue only on valid board.
                if (this.m_board != null) {
                    this.m_board.Tracer.Enabled = enabled;

                    // the list of an earlier Tracer(true) is released before it is replaced
                    if (this.m_tracer_msgs != null) {
                        this.m_tracer_msgs.Dispose();
                    }
                    if (enabled == true) {
                        this.m_tracer_msgs = new TracerMessageList();
                        this.m_tracer_parsed_msgs = new ParsedTracerMessageList(this.m_tracer_msgs, 10);
                        this.m_tracer_formatter = new FormattedTraceData(this.m_tracer_parsed_msgs, this.m_board.HardwareInfoOfOpenBoard);
                        this.m_tracer_pos = 0;
                    } else {
                        this.m_tracer_msgs = null;
                        this.m_tracer_parsed_msgs = null;
                        this.m_tracer_formatter = null;
                    }
                }
            }

            /// <summary>
            /// Pulls new messages from the board and returns one row per parsed message not handed
            /// out before. When the newest message is a ParsedTraceData without a stop condition it
            /// is held back and m_tracer_pos stops before it, so it is returned on a later call.
            /// Example: five parsed messages, m_tracer_pos 2, and message 4 has no stop condition,
            /// so cnt goes from 3 to 2, rows come from messages 2 and 3, and m_tracer_pos ends at
            /// 4.
            /// </summary>
            public string[,] TraceData {
                get {
                    // Continue only on valid board.
                    if ((this.m_board != null) && (this.m_board.Tracer.Enabled)) {
                        this.m_board.Tracer.ReceiveMessages(this.m_tracer_msgs);

                        ParsedTraceData ptd;
                        int cnt = this.m_tracer_parsed_msgs.Count - this.m_tracer_pos;

                        if (cnt == 0) {
                            return new string[0, 0];
                        }

                        if (((ptd = this.m_tracer_parsed_msgs[this.m_tracer_pos + cnt - 1] as ParsedTraceData) != null) && (ptd.stop_cond == false)) {
                            cnt--;
                        }

                        // Each row has eight columns in a fixed order: flags, message number, I2C
                        // address, length, absolute time, idle time, message time and data.
                        string[,] res = new string[cnt, 8];

                        for (int i = 0; i < cnt; i++) {
                            res[i, 0] = this.m_tracer_formatter.GetFlags(this.m_tracer_pos);
                            res[i, 1] = this.m_tracer_formatter.GetMessageNo(this.m_tracer_pos);
                            res[i, 2] = this.m_tracer_formatter.GetI2cAddress(this.m_tracer_pos);
                            res[i, 3] = this.m_tracer_formatter.GetLength(this.m_tracer_pos);
                            res[i, 4] = this.m_tracer_formatter.GetAbsTime(this.m_tracer_pos, 0);
                            res[i, 5] = this.m_tracer_formatter.GetIdleTime(this.m_tracer_pos);
                            res[i, 6] = this.m_tracer_formatter.GetMsgTime(this.m_tracer_pos);
                            res[i, 7] = this.m_tracer_formatter.GetData(this.m_tracer_pos);

                            this.m_tracer_pos++;
                        }

                        return res;
                    }

                    // Returned when there is no board or tracing is disabled.
                    return new string[0, 0];
                }
            }

        }
    }
}
