using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Communication.Services.Advanced;
using Calvoro.CB.SDT.SDK.Communication.Types;
using Calvoro.CB.SDT.SDK.Logging;
using System;

namespace Calvoro.CB.SDT.SDK.Communication.Services.Subscription
{
  /// <summary>
  /// Represents the context for the PJ2SubscriptionScheduler service.
  /// </summary>
  /// <typeparam name="U">The type of the controller updates.</typeparam>
  /// <typeparam name="D">The type of the data reads.</typeparam>
  class PJ2SubscriptionSchedulerContext<U, D> : IServiceContext
      where U : struct, IConvertible
      where D : struct, IConvertible
  {
    public Type ServiceType { get { return typeof(PJ2SubscriptionScheduler<U, D>); } }

    /// <summary>
    /// A copy of the request list kept in the service context.
    /// </summary>
    public PJ2Request<U>[] _requestsListSnapshot { get; set; }


    public IServiceContext _controllerContext { get; set; }

  }

  /// <summary>
  /// A numbered command with two arguments and a display name.
  /// </summary>
  struct Command
  {
    public ushort Num;
    public uint Arg1;
    public uint Arg2;
    public String Name;

    public Command(ushort command, uint arg1, uint arg2, String name)
    {
      Num = command;
      Arg1 = arg1;
      Arg2 = arg2;
      // "Write " is removed wherever it appears in the name, not only at the start; a null name
      // throws.
      Name = name.Replace("Write ", "");
    }
  }
}
