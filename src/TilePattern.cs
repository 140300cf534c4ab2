/// <summary>
/// A tile pattern thumbnail: its sprite name, and one character per tile in row-major order, "1"
/// for a selected tile and "0" for one left out.
/// </summary>
public class TilePattern
{
	public string spriteName;
	public string tilePattern;

	public TilePattern (string spriteName, string tilePattern)
	{
		this.spriteName = spriteName;
		this.tilePattern = tilePattern;
	}
}
