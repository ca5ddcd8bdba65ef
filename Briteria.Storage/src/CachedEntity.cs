namespace Briteria.Storage {
	public enum QrCodeEntityType {
		None,
        Ride = 10,
		Category = 20,
		SparePart = 30,
		/// <summary>
		/// Empty is an alias of None, so both have the value 0.
		/// </summary>
		Empty = None // no code read (010 MenuActivity)
	}
}
