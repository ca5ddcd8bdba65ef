namespace Briteria.Storage {
	public enum QrCodeEntityType {
		None,
        Ride = 10,
		Category = 20,
		SparePart = 30
	}
}
