/// <summary>
/// Sealed and empty: it declares no members, so it holds no state.
/// </summary>
sealed class Module1
{
}
