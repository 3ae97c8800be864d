namespace SaveDataSerializer
{
    public static class MapSerialization
    {
    }
}
