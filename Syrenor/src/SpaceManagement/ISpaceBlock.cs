namespace Syrenor.SpaceManagement
{
    /// <summary>
    /// One block of a space manager: a head and the data stored after it.
    /// </summary>
    interface ISpaceBlock
    {
        ISpaceBlockHead Header { get; }

        long Position { get; }

        byte[] GetData();

        byte[] GetData(int index, int length);

        void SetData(byte[] data);

        void SetData(byte[] data, int index);

        void Flush();
    }
}
