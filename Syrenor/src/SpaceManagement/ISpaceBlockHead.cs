namespace Syrenor.SpaceManagement
{
    /// <summary>
    /// The head of a space block: its whole size, how much data it can hold and how much it holds.
    /// </summary>
    interface ISpaceBlockHead
    {
        long BlockSize { get; }

        int Capacity { get; }

        int Size { get; }
    }
}
