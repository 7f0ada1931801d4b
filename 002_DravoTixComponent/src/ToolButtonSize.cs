namespace DravoTix.Component
{
	/// <summary>
	/// Client size of a ToolButton in pixels, by the image size it holds.
	/// </summary>
	public enum ToolButtonSize : int
	{
		/// <summary>
		/// Each value is the image size plus 5, which leaves room for ToolButton's border and
		/// pressed offset.
		/// </summary>
		E08=13,
		E16=21,
		E18=23,
		E20=25,
		E22=27,
		E24=29,
		E26=31,
		E28=33,
		E30=35,
		E32=37,
		E48=53,
		E64=69,
	}
}
