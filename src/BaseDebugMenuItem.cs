/// <summary>
/// Base for debug menu rows, which draw themselves in OnGUI using Name.
/// </summary>
public abstract class BaseDebugMenuItem
{
    protected string Name { get; set; }

    protected BaseDebugMenuItem()
    {
    }

    public abstract void OnGUI();

    public void SetName(string name)
    {
        this.Name = name;
    }
}
