using System;

namespace Calvoro.CB.SDT.SDK.Communication.Types
{
  /// <summary>
  /// Represents a conversion operation.
  /// </summary>
  /// <typeparam name="T">The type of the conversion result.</typeparam>
  public class Convertion<T> : IConvertion where T : struct
  {
    /// <summary>
    /// The function receives the channel ID as its first argument and the raw register value as its
    /// second.
    /// </summary>
    private Func<uint, uint, T> _convertionAction;

    /// <summary>
    /// Gets the type of the conversion result.
    /// </summary>
    public Type Type { get; private set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="Convertion{T}"/> class.
    /// </summary>
    /// <param name="action">The conversion function.</param>
    public Convertion(Func<uint, uint, T> action)
    {
      // Type records T, so callers can check it and then cast an IConvertion to the matching
      // Convertion<T>.
      Type = typeof(T);
      _convertionAction = action;
    }

    /// <summary>
    /// Executes the conversion operation.
    /// </summary>
    /// <param name="num">The first input value.</param>
    /// <param name="value">The second input value.</param>
    /// <returns>The result of the conversion operation.</returns>
    public T Execute(uint num, uint value)
    {
      return _convertionAction(num, value);
    }
  }
}
