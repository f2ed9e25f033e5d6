/*
 * Two immutable records copy named values out of a property dictionary into nullable fields
 * through Retriever.GetOrNull; a null dictionary leaves every field null.
 */
namespace Google.Draroro.HardwareInfo
{using System.Collections.Generic;

/// <summary>A RAM entry.</summary>
public class MemoryEntry
{
	public MemoryEntry()
	{
	}

	/// <summary>Initialises a new instance of the <see cref="MemoryEntry" /> struct.</summary>
	/// <param name="physicalMemory">The physical memory.</param>
	public MemoryEntry(IReadOnlyDictionary<string, object>? physicalMemory)
	{
		// A null dictionary skips the lookup, so the entry matches default(MemoryEntry).
		this.PartNumber = (string?)(physicalMemory != null ? Retriever.GetOrNull(physicalMemory, "PartNumber") : null);
		// Unboxing to uint? needs a boxed uint or null; another boxed type, such as int, throws
		// InvalidCastException.
		this.ConfiguredClockSpeed = (uint?)(physicalMemory != null ? Retriever.GetOrNull(physicalMemory, "ConfiguredClockSpeed") : null);
		// Capacity likewise must be a boxed ulong or null.
		this.CapacityBytes = (ulong?)(physicalMemory != null ? Retriever.GetOrNull(physicalMemory, "Capacity") : null);
	}

	/// <summary>Gets the part number.</summary>
	public string? PartNumber { get; set; }

	/// <summary>Gets the configured clock speed.</summary>
	public uint? ConfiguredClockSpeed { get; set; }

	/// <summary>Gets the capacity bytes.</summary>
	public ulong? CapacityBytes { get; set; }
}

/// <summary>A Motherboard entry.</summary>
public class MotherboardEntry
{
	public MotherboardEntry()
	{
	}

	/// <summary>Initialises a new instance of the <see cref="MotherboardEntry" /> struct.</summary>
	/// <param name="win32BaseBoard">The base board.</param>
	public MotherboardEntry(IReadOnlyDictionary<string, object>? win32BaseBoard)
	{
		// Each value must be a string or null, or the cast throws.
		this.Manufacturer = (string?)(win32BaseBoard != null ? Retriever.GetOrNull(win32BaseBoard, "Manufacturer") : null);
		this.Product = (string?)(win32BaseBoard != null ? Retriever.GetOrNull(win32BaseBoard, "Product") : null);
	}

	/// <summary>Gets the manufacturer.</summary>
	public string? Manufacturer { get; set; }

	/// <summary>Gets the product.</summary>
	public string? Product { get; set; }
}
}
