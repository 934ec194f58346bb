namespace AldeVel.Models.Common
{
	/// <summary>
	/// How content is scaled to fit its area: meet, fill, crop or stretch.
	/// </summary>
	public enum FitModes
	{
		Meet,
		Fill,
		Crop,
		Stretch
	}
}
