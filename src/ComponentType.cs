/// <summary>
/// Kind of component a Lua injection binds.
/// </summary>
public enum ComponentType
{
}
