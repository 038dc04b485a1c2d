/*
 * Generic EventArgs types that pass one value, a list, or two values of caller-chosen types to
 * event handlers; each takes its payload in the constructor and leaves it settable afterward.
 */
using System;
using System.Collections.Generic;

namespace Calvoro.CB.SDT.SDK
{
    public class CustomEventArgs<T> : EventArgs
    {
        public T Paremeter{ get; set; }
        public CustomEventArgs(T param)
        {
            Paremeter = param;
        }
    }

    public class CustomListEventArgs<T> : EventArgs
    {
        public List<T> DataList{ get; set; }
        public CustomListEventArgs(List<T> dataList)
        {
            DataList = dataList;
        }
    }

    public class CustomEventArgsWith2Params<Param1T,Param2T> : EventArgs
    {
        public Param1T Paremeter1{ get; set; }
        public Param2T Paremeter2{ get; set; }
        public CustomEventArgsWith2Params(Param1T param1, Param2T param2)
        {
            Paremeter1 = param1;
            Paremeter2 = param2;
        }
    }
}
