/*
 * Character counts read for a column name and for each text field width, plus a maximum column
 * count constant.
 */
namespace TDBLoader
{
    
    public class TDBDefine
    {
        public const int cnCulumnNameTextCount = 32;

        public const int cnShortTextCount = 32;

        public const int cnMediumTextCount = 64;

        public const int cnLargeTextCount = 256;

        public const int MAX_COLUMN_COUNT = 150;
    }
}
