namespace BrazilGCTools {
	/// <summary>
	/// This class implements functions that can be passed to methods for performing a custom functions.
	/// </summary>
	/// <typeparam name="TResult">The type of the value returned by the function.</typeparam>
	/// <typeparam name="T">The type of the argument that will be passed to the callback method when it is invoked.</typeparam>
	/// <param name="args">The argument that is passed to the callback function.</param>
	/// <returns>This value that will be returned by the method calling the callback function.</returns>
	public delegate TResult Function<TResult, T>(T args);
}
