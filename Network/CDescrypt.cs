/*
 * Decrypts a packet header whose first four bytes carry a per-packet key and whose next four carry
 * a hash of the remaining bytes. The working XOR key is the incoming key XORed with the previous
 * packet's raw key. decrypt must therefore see every header exactly once and in arrival order, and
 * init restarts that chain.
 */
using System;


namespace Network
{
    public class CDescrypt : IDescrypt
    {
        public const int KEY_SIZE = 4;  //current pos xor size
        public const int CRC_SIZE = 4;
        public const int ENCRYPT_INFO_SIZE = 8;

        private byte[] _process_key;
        private byte[] _sync_key;

        public CDescrypt()
        {
            _process_key = new byte[KEY_SIZE];
            _sync_key = new byte[KEY_SIZE];
        }

        public void init()
        {
            for (int i = 0; i < KEY_SIZE; i++)
            {
                _process_key[i] = 0;
                _sync_key[i] = 0;
            }
        }

        /// <summary>
        /// Multiplicative hash: factor starts at 63689 and is multiplied by 378551 after each byte,
        /// both products wrapping. Empty input gives 0, and a single byte 5 gives 5.
        /// </summary>
        public int get_hash_value( byte[] buffer, int buffer_start_pos, int buffer_size )
        {
            uint SEED = 378551;
            uint factor = 63689;
            int hash = 0;
            // We do use signed-type so whenever converting unsigned to signed, should consider existence of negative-number.
            for ( int i = 0; i < buffer_size; i++ )
            {
                // hash * factor is computed as a long and then truncated to int.
                hash = ( int )( hash * factor + buffer[ buffer_start_pos + i ] );
                factor *= SEED;
            }

            return hash;
        }

        /// <summary>
        /// Needs at least ENCRYPT_INFO_SIZE bytes at encrypted_start_pos. With the 12-byte
        /// Packet_HEADER, only its last four bytes, id and size, are XORed.
        /// </summary>
        public unsafe bool decrypt( byte[] encrypted_data, int encrypted_start_pos, int encrypted_size, byte[] data, int data_start_pos, out int data_size )
        {
            // 키 복사
            int crc = 0;
            for (int i = 0; i < KEY_SIZE; ++i)
                _process_key[i] = (byte)(encrypted_data[encrypted_start_pos + i] ^ _sync_key[i]);

            // 동기화 키 복사
            Buffer.BlockCopy( encrypted_data, encrypted_start_pos, _sync_key, 0, KEY_SIZE );
            // 크기 체크
            fixed (byte* ptr = &encrypted_data[encrypted_start_pos + KEY_SIZE])
            {
                // Reads the stored hash from bytes 4 to 7 in the host's byte order.
                crc = *(int*)ptr;
            }
            // A hash that already matches the bytes as they arrived is taken as plain data, which
            // is returned unchanged; the key chain has still advanced.
            if ( crc == get_hash_value( encrypted_data, encrypted_start_pos + ENCRYPT_INFO_SIZE, encrypted_size - ENCRYPT_INFO_SIZE ) )
            {
                data_size = encrypted_size;
                return true;
            }

            // 복호화
            for ( int i = ENCRYPT_INFO_SIZE; i < encrypted_size; ++i )
            {
                // Output goes to data at encrypted_start_pos + i, the same offsets as the input,
                // so in-place use as in Header_decrypt works. Key byte i % 4 repeats every four
                // bytes.
                data[encrypted_start_pos + i] = (byte)(encrypted_data[encrypted_start_pos + i] ^ _process_key[i% KEY_SIZE]);
            }

            // CRC 체크

            if ( crc != get_hash_value( data, encrypted_start_pos + ENCRYPT_INFO_SIZE, encrypted_size - ENCRYPT_INFO_SIZE ) )
            {
                data_size = 0;
                return false;
            }

            data_size = encrypted_size;
            return true;
        }
    }
}
