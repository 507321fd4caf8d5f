/*
 * Decryption contract that ClientNet applies in place to each received header; decrypt reports
 * success and the resulting size.
 */
namespace Network
{
public interface IDescrypt
    {
        void init();
        int get_hash_value( byte[] buffer, int buffer_start_pos, int buffer_size );
        bool decrypt( byte[] encrypted_data, int encrypted_start_pos, int encrypted_size, byte[] data, int data_start_pos, out int data_size );
    }
}
