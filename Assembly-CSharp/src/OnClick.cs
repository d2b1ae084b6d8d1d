	/// <summary>
	/// Delegate for click callbacks that receive an integer index.
	/// </summary>
	public delegate void OnClick(int index);
