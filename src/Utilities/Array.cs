namespace Renlarix.MediaKit.Sample.Utilities
{
    public static class Array
    {
        public static int[] Instantiate(int length, int value)
        {
            int[] values = new int[length];
            System.Array.Fill(values, value);
            return values;
        }
    }
}
