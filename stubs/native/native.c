/* Stand-in for the game's native library `native` (libnative.so): Change returns its byte unchanged,
   since the real transform is not part of the source. */
unsigned char Change(unsigned char data)
{
    return data;
}
