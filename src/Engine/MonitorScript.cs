/*
 * Holds a script string unchanged; Text, GetText and ToString all return that same string.
 */
namespace Almevex.Engine
{
public class MonitorScript
{

	private string script;

	public string Text {
		get {
			return script;
		}
	}

	public MonitorScript(string str)
	{
		script = str;
	}

    public override string ToString()
    {
        return script;
    }

    public string GetText()
    {
        return script;
    }

}

}
