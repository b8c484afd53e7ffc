using System;

namespace brabevex {
    namespace I2cApiLabview {
        /// <summary>
        /// Enumeration of i2cMaster board types.
        /// </summary>
        public enum BoardType {
            /// <summary>
            /// Enumeration element for i2cMaster TracII 100kHz.
            /// You will lose any bitrates above 100kHz !
            /// </summary>
            TRACII_100 = 0,

            /// <summary>
            /// Enumeration element for i2cMaster TracII 400kHz.
            /// You will lose any bitrates above 400kHz !
            /// </summary>
            TRACII_400 = 1,

            /// <summary>
            /// Enumeration element for i2cMaster TracII XL 1Mhz.
            /// </summary>
            TRACII_XL = 2,

            /// <summary>
            /// Enumeration element for i2cMaster ConnII.
            /// </summary>
            CONNII = 3,

            /// <summary>
            /// Enumeration element for i2cMaster ConnII Mini Master.
            /// </summary>
            CONNII_MM = 4,

            /// <summary>
            /// Dummy board for testing.
            /// </summary>
            DUMMY = 5,
        }

        /// <summary>
        /// An enumeration of possible parallel ports.
        /// </summary>
        public enum LptPort {
            /// <summary>
            /// No parallel port.
            /// </summary>
            OFF = 0,

            /// <summary>
            /// Parallel port LPT1.
            /// </summary>
            LPT1 = 1,

            /// <summary>
            /// Parallel port LPT2.
            /// </summary>
            LPT2 = 2,

            /// <summary>
            /// Parallel port LPT3.
            /// </summary>
            LPT3 = 3,
        }

        /// <summary>
        /// An exception class for Labview specific errors.
        /// </summary>
        public class LabviewException : Exception {

            public LabviewException(string str) : base(str) { }

        } // End of class

    }
}
