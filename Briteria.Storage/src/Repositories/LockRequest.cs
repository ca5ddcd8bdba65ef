/*
 * Flags naming which side of a lock is requested; All combines Sync and Gui into 3.
 */
using System;

namespace Briteria.Storage.Repositories {
	[Flags]
	public enum LockRequest {
		Sync = 1,
		Gui = 1 << 1,
		All = Sync | Gui
	}
}
