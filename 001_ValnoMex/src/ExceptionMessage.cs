/*
 * Numeric result codes as integer constants; the converter tests expect the same numbers, such as
 * 11111 on success and 31147 for a missing or other serial.
 */
namespace ValnoMex
{
    public class ExceptionMessage
    {
        public const int E_PS_CONVERTER_SUCCESS = 11111;
        public const int E_PS_CONVERTER_FILE_NOT_EXIST = 31131;
        public const int E_PS_CONVERTER_OUTFILE_EMPTY = 31139;
        public const int E_PS_CONVERTER_INVALID_LICENSE = 31147;
        public const int E_PS_CONVERTER_INFILE_EMPTY = 21311;
        public const int E_PS_CONVERTER_WRONG_PS_FORMAT = 21419;
        public const int E_PS_CONVERTER_CANNOT_FIND_CONTENTTYPE = 21423;
        public const int E_PS_CONVERTER_UNKNONWN_ERROR = 19999;
    }
}
