/*
 * Pass-through IDescrypt that ClientNet uses by default: nothing is decrypted, the hash is always
 * 0, and decrypt always reports success with the size it was given, so Header_decrypt's size check
 * passes.
 */
namespace Network
{
    public class CNotuse_Descrypt : IDescrypt
    {
        public void init()
        {
            
        }

        public int get_hash_value(byte[] buffer, int buffer_start_pos, int buffer_size)
        {
            return 0;
        }

        public bool decrypt(byte[] encrypted_data, int encrypted_start_pos, int encrypted_size, byte[] data, int data_start_pos, out int data_size)
        {
            data = encrypted_data;

            data_size = encrypted_size;
            return true;
        }
    }
}
