using System;
using System.Collections.Generic;

namespace Calvoro.CB.SDT.SDK
{
    /// <summary>
    /// General event arguments with one parameter of type T, accessible by Paremeter property
    /// </summary>
    public class CustomEventArgs<T> : EventArgs
    {
        /// <summary>
        /// The misspelled name is public API, so renaming it breaks callers.
        /// </summary>
        public T Paremeter { get; set; }

        /// <summary>
        /// Wraps a single value so events can pass it without defining a dedicated EventArgs type.
        /// </summary>
        public CustomEventArgs(T param)
        {
            this.Paremeter = param;
        }
    }

    /// <summary>
    /// General event arguments with a list of items of type T, accessible by DataList property
    /// </summary>
    public class CustomListEventArgs<T> : EventArgs
    {
        public List<T> DataList { get; set; }

        public CustomListEventArgs(List<T> dataList)
        {
            this.DataList = dataList;
        }
    }


    /// <summary>
    /// Same pattern as CustomEventArgs, carrying two values of independent types.
    /// </summary>
    public class CustomEventArgsWith2Params<Param1T, Param2T> : EventArgs
    {
        public Param1T Paremeter1 { get; set; }
        public Param2T Paremeter2 { get; set; }

        public CustomEventArgsWith2Params(Param1T param1, Param2T param2)
        {
            this.Paremeter1 = param1;
            this.Paremeter2 = param2;
        }
    }

}
