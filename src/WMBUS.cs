namespace HIDBootLoader
{
    internal class WMBUS
    {
        public void devadd(string SNR, int TStamp, int srv, int TInt, int Signal, int Status, int Access)
        {
        }
    }
}
