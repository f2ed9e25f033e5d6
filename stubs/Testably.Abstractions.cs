/*
 * Stand-in for the Testably.Abstractions package, which no registry here serves: its RealFileSystem,
 * the machine's own file system, here TestableIO's FileSystem.
 */
namespace Testably.Abstractions
{
    public sealed class RealFileSystem : System.IO.Abstractions.FileSystem
    {
    }
}
