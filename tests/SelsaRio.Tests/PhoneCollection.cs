namespace SelsaRio.Tests;

/// <summary>Tests that drive the app through the Phone: they share MAUI's static state, one at a time.</summary>
[CollectionDefinition("Phone", DisableParallelization = true)]
public class PhoneCollection
{
}
