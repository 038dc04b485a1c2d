namespace RenviNix
{
    using System;

    namespace Helpers
    {
        #region Enumeration

        /// <summary>
        /// Indicates the channels which should be refreshed after the calling of GetExtendedStatusAndState.
        /// </summary>
        [Flags]
        public enum StatusChanel : uint
        {
            /// <summary>
            /// Nothing to refresh.
            /// </summary>
            None = 0x00000000,

            /// <summary>
            /// Out EOS, refresh values.
            /// </summary>
            OutEos = 0x00000001,

            /// <summary>
            /// In EOS, refresh values.
            /// </summary>
            InEos = 0x00000002,

            /// <summary>
            /// Lost position, refresh values.
            /// </summary>
            LostPosition = 0x00000004,

            /// <summary>
            /// Erorr, refresh values.
            /// </summary>
            Error = 0x00000008,

            /// <summary>
            /// Out direction, refresh values.
            /// </summary>
            OutDirection = 0x00000010,

            /// <summary>
            /// In direction, refresh values.
            /// </summary>
            InDirection = 0x00000020,

            /// <summary>
            /// Overload, refresh values.
            /// </summary>
            Overload = 0x00000040,

            /// <summary>
            /// Erorr 1, refresh values.
            /// </summary>
            Error1 = 0x00000080,

            /// <summary>
            /// Erorr 2, refresh values.
            /// </summary>
            Error2 = 0x00000100,

            /// <summary>
            /// Erorr 3, refresh values.
            /// </summary>
            Error3 = 0x00000200,

            /// <summary>
            /// Indicates if there is no meaningful information in the data byte.
            /// In this case the data for the previous packet should be used.
            /// </summary>
            NoData = 0x00000400
        }

        #endregion Enumeration
    }
}

namespace CO61SDKView
{
    using System;

    #region Enumeration

    /// <summary>
    /// Indicates the channels which should be refreshed after the calling of GetExtendedStatusAndState.
    /// </summary>
    [Flags]
    public enum StatusChanel : uint
    {
        /// <summary>
        /// Nothing to refresh.
        /// </summary>
        None = 0x00000000,

        /// <summary>
        /// Out EOS, refresh values.
        /// </summary>
        OutEos = 0x00000001,

        /// <summary>
        /// In EOS, refresh values.
        /// </summary>
        InEos = 0x00000002,

        /// <summary>
        /// Lost position, refresh values.
        /// </summary>
        LostPosition = 0x00000004,

        /// <summary>
        /// Erorr, refresh values.
        /// </summary>
        Error = 0x00000008,

        /// <summary>
        /// Out direction, refresh values.
        /// </summary>
        OutDirection = 0x00000010,

        /// <summary>
        /// In direction, refresh values.
        /// </summary>
        InDirection = 0x00000020,

        /// <summary>
        /// Overload, refresh values.
        /// </summary>
        Overload = 0x00000040,

        /// <summary>
        /// Indicates if there is no meaningful information in the data byte.
        /// In this case the data for the previous packet should be used.
        /// </summary>
        NoData = 0x00000100
    }

    #endregion Enumeration
}
