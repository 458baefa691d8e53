// Stand-ins for outside code of which the scripts use little: the DOTween namespace (only imported) and the
// AndroidBarMan system-bar script (the device's navigation bar, printed).
namespace DG.Tweening
{
	static class DOTween
	{
	}
}

public static class AndroidBarMan
{
	public enum States
	{
		Visible,
		Hidden,
	}

	static States state = States.Visible;

	public static States navigationBarState
	{
		get { return state; }
		set { state = value; UnityEngine.Engine.Print("navigation bar: " + value); }
	}
}
