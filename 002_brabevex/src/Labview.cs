using System;
using System.Runtime.InteropServices;

using brabevex.I2cApi.DotNet;

using brabevex.I2cApiLabview;

namespace brabevex {
    namespace I2cApiLabview {
        /// <summary>
        /// The actual Labview interface to the I2C master.
        /// It encapsulates Labview functionality.
        /// </summary>
        public partial class Labview {
            /// <summary>
            /// The single worker thread that runs every backend call; set to null once a Close
            /// request has been handled.
            /// </summary>
            private System.Threading.Thread m_thread;
            private System.Threading.AutoResetEvent m_event_request;
            private System.Threading.AutoResetEvent m_event_finished;
            /// <summary>
            /// Request slot shared with the worker: the caller writes it before signalling
            /// m_event_request, the worker reads it after waking. Only one request may be in
            /// flight, since the field holds a single task.
            /// </summary>
            private Object m_task;
            /// <summary>
            /// Set by the worker when a request fails, cleared at the start of each request.
            /// </summary>
            private LabviewException m_exception;

            private LabviewBackend m_labview;

            /// <summary>
            /// Constructor. Initializes the thread, sets up synchronization objects and so forth.
            /// </summary>
            public Labview() {
                // The backend is only ever touched from the worker thread, so its calls are
                // serialized.
                this.m_labview = new LabviewBackend();

                this.m_event_request = new System.Threading.AutoResetEvent(false);
                this.m_event_finished = new System.Threading.AutoResetEvent(false);

                // The thread is started here and keeps waiting for requests until a Close request
                // ends its loop, so each instance owns a running thread from construction on. It
                // runs in the background, so an instance that is never closed does not keep the
                // process alive.
                this.m_thread = new System.Threading.Thread(LabviewThreadMain);
                this.m_thread.Name = "I2C.Labview Backend";
                this.m_thread.IsBackground = true;
                this.m_thread.Start();
            }




            // OPEN

            private class TaskOpen {
                public BoardType board_type;
                public UInt16 serial_number;
                public string network_address;
                public UInt16 network_port;
                public string password;
                public LptPort lpt_port;
            }

            /// <summary>
            /// Opens the board with the specified serial number.
            /// </summary>
            /// <param name="board_type">The i2c master board type. TracII 100kHz, ConnII, TracII XL, TracII Mini ...</param>
            /// <param name="serial_number">The serial number.</param>
            /// <param name="network_address">The IP address or 0 if serial_number == 0.</param>
            /// <param name="network_port">The port number or 0 if serial_number == 0.</param>
            /// <param name="password">A password or "" if serial_number == 0.</param>
            /// <param name="lpt_port">The parallel port which is used.</param>
            public void Open(BoardType board_type, UInt16 serial_number, string network_address, UInt16 network_port, string password, LptPort lpt_port) {
                // Arguments are copied into a task object so the worker thread can read them after
                // the hand-off.
                var task = new TaskOpen();
                task.board_type = board_type;
                task.serial_number = serial_number;
                task.network_address = network_address;
                task.network_port = network_port;
                task.password = password;
                task.lpt_port = lpt_port;

                this.ExecuteTask(task);
            }
            // End of method






            // CLOSE

            private class TaskClose {
            }

            /// <summary>
            /// Closes a previously opened board.
            /// </summary>
            public void Close() {
                // A Close request also ends the worker loop, so this instance takes no further
                // requests after it.
                var task = new TaskClose();

                this.ExecuteTask(task);
            }
            // End of method






            // IS_OPEN

            private class TaskIsOpen {
                public bool result;
            }

            /// <summary>
            /// Returns whether a board is open or not.
            /// </summary>
            public bool IsOpen {
                // Marshalled as a one-byte boolean for callers that expect a single byte rather
                // than a four-byte value.
                [return: MarshalAs(UnmanagedType.U1)]
                get {
                    var task = new TaskIsOpen();

                    this.ExecuteTask(task);

                    return task.result;
                }

            } // End of property






            // MASTER

            private class TaskMaster {
                public UInt16 i2c_address;
                public bool i2c_address_10bit;
                public bool tx;
                public byte[] tx_data;
                public bool rx;
                public UInt32 rx_number_bytes;
                public UInt32 bitrate;
                public UInt32 bitrate_hs;

                /// <summary>
                /// Filled in by the worker thread and read back only after ExecuteTask returns.
                /// </summary>
                public byte[] result;
            }

            /// <summary>
            /// Performs a single transmit/receive transaction or a sequence of transmit and receive transactions.
            /// </summary>
            /// <param name="i2c_address">The i2c address.</param>
            /// <param name="i2c_address_10bit">True for 10 bit addresses, false for 7 bit addresses.</param>
            /// <param name="tx">True for write transaction.</param>
            /// <param name="tx_data">The data to be written.</param>
            /// <param name="rx">True for read transaction.</param>
            /// <param name="rx_number_bytes">The number of bytes which are read.</param>
            /// <param name="bitrate">The bitrate to use. Use 0 for bitrate of the board.</param>
            /// <param name="bitrate_hs">The high speed bitrate to use. Use 0 for normal operation.</param>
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
                var task = new TaskMaster();
                task.i2c_address = i2c_address;
                task.i2c_address_10bit = i2c_address_10bit;
                task.tx = tx;
                task.tx_data = tx_data;
                task.rx = rx;
                task.rx_number_bytes = rx_number_bytes;
                task.bitrate = bitrate;
                task.bitrate_hs = bitrate_hs;

                this.ExecuteTask(task);

                return task.result;
            }
            // End of method






            // ADC

            private class TaskAdc {
                public int sampling_rate;
                public int pretrigger;
                public bool use_start_as_trigger;
                public bool use_stop_as_trigger;
                public bool use_ack_as_trigger;
                public bool use_nack_as_trigger;
                public bool use_error_as_trigger;
                public bool use_testpin1_as_trigger;
                public bool use_testpin2_as_trigger;

                public byte[] result_scl;
                public byte[] result_sda;
            }

            /// <summary>
            /// Cached samples from the last Adc call; AdcScl and AdcSda return these without a
            /// worker round trip, so they stay stale until the next Adc call.
            /// </summary>
            byte[] result_scl;
            byte[] result_sda;

            /// <summary>
            /// Performs a analog to digital conversion.
            /// </summary>
            /// <param name="sampling_rate">The sampling rate.</param>
            /// <param name="pretrigger">The pretrigger.</param>
            /// <param name="use_start_as_trigger">True if start condition shall be used as a trigger.</param>
            /// <param name="use_stop_as_trigger">True if stop condition shall be used as a trigger.</param>
            /// <param name="use_ack_as_trigger">True if acknowledge bit shall be used as a trigger.</param>
            /// <param name="use_nack_as_trigger">True if negative acknowledge bit shall be used as a trigger.</param>
            /// <param name="use_error_as_trigger">True if error condition shall be used as a trigger.</param>
            /// <param name="use_testpin1_as_trigger">True if TESTPIN 1 shall be used as a trigger.</param>
            /// <param name="use_testpin2_as_trigger">True if TESTPIN 2 shall be used as a trigger.</param>
            public void Adc(
                int sampling_rate,
                int pretrigger,
                [MarshalAs(UnmanagedType.U1)] bool use_start_as_trigger,
                [MarshalAs(UnmanagedType.U1)] bool use_stop_as_trigger,
                [MarshalAs(UnmanagedType.U1)] bool use_ack_as_trigger,
                [MarshalAs(UnmanagedType.U1)] bool use_nack_as_trigger,
                [MarshalAs(UnmanagedType.U1)] bool use_error_as_trigger,
                [MarshalAs(UnmanagedType.U1)] bool use_testpin1_as_trigger,
                [MarshalAs(UnmanagedType.U1)] bool use_testpin2_as_trigger
            ) {
                var task = new TaskAdc();
                task.sampling_rate = sampling_rate;
                task.pretrigger = pretrigger;
                task.use_start_as_trigger = use_start_as_trigger;
                task.use_stop_as_trigger = use_stop_as_trigger;
                task.use_ack_as_trigger = use_ack_as_trigger;
                task.use_nack_as_trigger = use_nack_as_trigger;
                task.use_error_as_trigger = use_error_as_trigger;
                task.use_testpin1_as_trigger = use_testpin1_as_trigger;
                task.use_testpin2_as_trigger = use_testpin2_as_trigger;

                this.ExecuteTask(task);

                // Copied out of the task so the property getters need not go through the worker
                // thread.
                this.result_scl = task.result_scl;
                this.result_sda = task.result_sda;
            }
            // End of method

            /// <summary>
            /// Gets the analog SCL samples.
            /// </summary>
            public byte[] AdcScl {
                get {
                    return this.result_scl;
                }
            }

            /// <summary>
            /// Gets the analog SDA samples.
            /// </summary>
            public byte[] AdcSda {
                get {
                    return this.result_sda;
                }
            }






            // TRACER

            private class TaskTracer {
                public bool enable;
            }

            /// <summary>
            /// Call this function once he wants to start bus tracing, or stop tracing.
            /// </summary>
            /// <param name="enable">True will start tracing, false will stop tracing.</param>
            public void Tracer([MarshalAs(UnmanagedType.U1)] bool enable) {
                var task = new TaskTracer();
                task.enable = enable;

                this.ExecuteTask(task);
            }

            private class TaskTracerGetData {
                /// <summary>
                /// Rows are trace messages with eight formatted columns, as built by the backend.
                /// </summary>
                public string[,] data;
            }

            /// <summary>
            /// Fetches new tracing data.
            /// </summary>
            public string[,] TraceData {
                get {
                    var task = new TaskTracerGetData();

                    this.ExecuteTask(task);

                    return task.data;
                }

            } // End of property






            /// <summary>
            /// Hands the task to the worker thread and waits until it is done; an error of the
            /// worker is raised again here, on the caller's thread. Callers on other threads wait
            /// their turn, so one task at a time is in flight.
            /// </summary>
            private void ExecuteTask(Object task) {
                lock (this.m_event_request) {
                    if (this.m_thread == null) {
                        throw new LabviewException("The Labview interface has been closed.");
                    }

                    this.m_task = task;
                    this.m_event_request.Set();
                    this.m_event_finished.WaitOne();

                    if (this.m_exception != null) {
                        throw this.m_exception;
                    }
                }
            }

            /// <summary>
            /// This is the thread function. Whenever work shall be done, they signal
            /// a work request event and put the request in m_task; the thread then processes
            /// the request. Once it is finished they signale a work finished event.
            /// Note that we must capsule any exceptions because we can't just throw them
            /// across thread boundaries without it crushing.
            /// </summary>
            private void LabviewThreadMain() {
                // Becomes true only after a Close request, so the loop ends and the thread exits
                // once that request has been signalled as finished.
                bool kill_thread = false;
                while (!kill_thread) {
                    // Idling...
                    this.m_event_request.WaitOne();

                    // Reset before each request so a failure from an earlier request is not
                    // reported for this one.
                    m_exception = null;
                    try {

                        // OPEN REQUEST
                        {
                            // Each request type is tested in turn; m_task holds one task object,
                            // so at most one block runs per wake-up.
                            var task = m_task as TaskOpen;
                            if (task != null) {
                                this.m_labview.Open(task.board_type, task.serial_number, task.network_address, task.network_port, task.password, task.lpt_port);
                            }
                        }

                        // CLOSE REQUEST
                        {
                            var task = m_task as TaskClose;
                            if (task != null) {
                                // Set before Close is called so the loop still ends if Close
                                // throws.
                                kill_thread = true;
                                this.m_labview.Close();

                                // After this the backend is gone; any request reaching the worker
                                // would fail on a null backend.
                                this.m_labview = null;
                                this.m_thread = null;
                            }
                        }

                        // IS_OPEN REQUEST
                        {
                            var task = m_task as TaskIsOpen;
                            if (task != null) {
                                task.result = this.m_labview.IsOpen;
                            }
                        }

                        // MASTER REQUEST
                        {
                            var task = m_task as TaskMaster;
                            if (task != null) {
                                task.result = this.m_labview.Master(task.i2c_address, task.i2c_address_10bit, task.tx, task.tx_data, task.rx, task.rx_number_bytes, task.bitrate, task.bitrate_hs);
                            }
                        }

                        // ADC REQUEST
                        {
                            var task = m_task as TaskAdc;
                            if (task != null) {
                                this.m_labview.Adc(task.sampling_rate, task.pretrigger, task.use_start_as_trigger, task.use_stop_as_trigger, task.use_ack_as_trigger, task.use_nack_as_trigger, task.use_error_as_trigger, task.use_testpin1_as_trigger, task.use_testpin2_as_trigger);

                                task.result_scl = this.m_labview.AdcScl;
                                task.result_sda = this.m_labview.AdcSda;
                            }
                        }

                        // TRACER REQUEST
                        {
                            var task = m_task as TaskTracer;
                            if (task != null) {
                                this.m_labview.Tracer(task.enable);
                            }
                        }

                        // TRACER GET DATA REQUEST
                        {
                            var task = m_task as TaskTracerGetData;
                            if (task != null) {
                                task.data = this.m_labview.TraceData;
                            }
                        }

                    } catch (System.Exception e) {
                        // Only the message is kept; the original exception type and stack trace
                        // are lost when the error is wrapped.
                        this.m_exception = new LabviewException(e.Message);
                    }

                    // Signal we have finished the task.
                    this.m_event_finished.Set();
                }
            }
            // End of method

        } // End of class

    }
}
