using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Communication.Types;
using System;

namespace Calvoro.CB.SDT.SDK.Communication.Services.Subscription
{
  /// <summary>
  /// Represents a request for a specific data reading type.
  /// </summary>
  /// <typeparam name="T">The type of the data reading type.</typeparam>
  public class PJ2Request<T> where T : struct, IConvertible
  {
    /// <summary>
    /// Gets or sets the generation of the request for this controller.
    /// It is used for comparison to keep track if a old request is accidentally left in the controller,
    /// so that this old request can be recognized and discarded.
    /// </summary>
    public int Generation { get; set; }

    /// <summary>
    /// Gets a value indicating whether the request has been initialized.
    /// Requests are initialized at the beginning for each e.g. controller "re"connection and must at least be send once after initialization to make system work.
    /// </summary>
    public bool IsInitializid { get; private set; }

    /// <summary>
    /// Gets or sets a value indicating whether the data should be retrived immidiatly.
    /// </summary>
    public bool Forced { get; set; }

    /// <summary>
    /// Gets the priority of the request.
    /// </summary>
    public readonly RequestPriority Priority;

    /// <summary>
    /// Gets the data reading type of the request.
    /// </summary>
    public readonly T UpdateType;

    /// <summary>
    /// Gets the register names associated with the request.
    /// </summary>
    public readonly string[] RegisterOrFrameNames;

    /// <summary>
    /// Set only by the constructor.
    /// </summary>
    public readonly bool IsCommand;

    /// <summary>
    /// Initializes a new instance of the PJ2Request class.
    /// </summary>
    /// <param name="type">The data reading type of the request.</param>
    /// <param name="priority">The priority of the request.</param>
    /// <exception cref="ArgumentException">Thrown when type is not an enum.</exception>
    public PJ2Request(T type, RequestPriority priority, bool isCommand = false)
    {
      if (!typeof(T).IsEnum)
      {
        throw new ArgumentException("T must be an enum");
      }
      this.IsCommand = isCommand;
      Priority = priority;
      UpdateType = type;
      // Null when no binding is registered for type, and ToString then throws
      // NullReferenceException.
      RegisterOrFrameNames = BindingsRegistry<T>.GetInstance().GetBinding(type);
      // Every new request starts uninitialized and unforced, so it must be marked after its first
      // send.
      IsInitializid = false;
      Forced = false;
    }

    /// <summary>
    /// Marks the request as initialized.
    /// </summary>
    public void MarkAsInitialized()
    {
      IsInitializid = true;
    }

    /// <summary>
    /// Returns a string representation of the request.
    /// </summary>
    /// <returns>A string representation of the request.</returns>
    public override string ToString()
    {
      // Requires RegisterOrFrameNames to be non-null.
      return $"Type:{UpdateType}; RegisterOrFrameNames:(Count:{RegisterOrFrameNames.Length});Prioriry:{Priority}";
    }
  }
}
