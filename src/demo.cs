/// <summary>
/// Switches the AnimatedObject rotation on and off.
/// </summary>
public class demo
{
	public static bool RotationEnalbed = true;
}
