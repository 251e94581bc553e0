/*
 * Central store of application paths, camera and device limits, and protocol constants, plus two
 * helpers. Every path is built from the startup folder or from a fixed folder under the user's
 * Personal folder by appending names after a backslash. CheckPathValidity tests a name against a
 * forbidden-character pattern and a UTF-8 byte limit. CheckAndCreateBasicDirectories makes the
 * main working folders when they are missing.
 */
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ImageLib.Params
{
    public static class SystemParam
    {
        // 경로 관련 변수
        public static readonly string ROOT_PATH = Application.StartupPath;
        /// <summary>
        /// Static readonly fields initialise in the order they are written, so each derived path
        /// must stay below the field it is built from; moved above it, the format would get null
        /// and the prefix would be missing.
        /// </summary>
        public static readonly string DOCUMENT_PATH = string.Format("{0}\\Doc", ROOT_PATH);

        // 사용자 경로
        public static readonly string USER_MANUAL_PATH = string.Format("{0}\\UserManual.pdf", DOCUMENT_PATH);
        /// <summary>
        /// The per-user root under the Personal special folder, which every working, image, log and
        /// temp path below extends.
        /// </summary>
        public static readonly string USER_FOLDER_PATH = string.Format("{0}\\Miledor\\Vision Master", System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal));
        public static readonly string WORK_PATH = string.Format("{0}\\Work", USER_FOLDER_PATH);
        public static readonly string IMAGE_PATH = string.Format("{0}\\Image", USER_FOLDER_PATH);
        /// <summary>
        /// RESULT_IMAGE_PATH nests under IMAGE_PATH and SETUP_PATH under TEMP_PATH, so changing a
        /// parent moves these too.
        /// </summary>
        public static readonly string RESULT_IMAGE_PATH = string.Format("{0}\\ResultImage", IMAGE_PATH);
        public static readonly string LOG_PATH = string.Format("{0}\\Log", USER_FOLDER_PATH);
        public static readonly string PROGRAM_LOG_PATH = string.Format("{0}\\ProgramLog", LOG_PATH);
        public static readonly string SAMPLES_PATH = string.Format("{0}\\Samples", USER_FOLDER_PATH);
        public static readonly string SYSTEM_PATH = string.Format("{0}\\System", USER_FOLDER_PATH);
        public static readonly string TEMP_PATH = string.Format("{0}\\Temp", USER_FOLDER_PATH);
        public static readonly string SETUP_PATH = string.Format("{0}\\SetupFile", TEMP_PATH);
        
        /// <summary>
        /// MAC Check 경로
        /// </summary>
        public static readonly string CHECK_DEVICE_PATH = string.Format("{0}\\CheckDevice", USER_FOLDER_PATH);
        /// <summary>
        /// The device-check log folders and files all sit under CHECK_DEVICE_PATH.
        /// </summary>
        public static readonly string CHECK_DEVICE_LOG_SEMI = string.Format("{0}\\SemiLog", CHECK_DEVICE_PATH);
        public static readonly string CHECK_DEVICE_LOG_FULL = string.Format("{0}\\FullLog", CHECK_DEVICE_PATH);
        public static readonly string MAC_LABEL_LAYOUT_FILE = string.Format("{0}\\LabelLayout.eph", CHECK_DEVICE_PATH);
        public static readonly string MAC_CSV_FILE = string.Format("{0}\\MacAddress.csv", CHECK_DEVICE_PATH);
        // 서버 업데이트 경로
        public static readonly string INTERNAL_UPDATE_SERVER_ADDRESS = "http://203.0.113.10:7777/";
        public static readonly string EXTERNAL_UPDATE_SERVER_ADDRESS = "http://update-server.example/update/VisionMaster/";

        // 메모리 관련 변수
        public static readonly int MIN_PIXEL_VALUE = 0;
        public static readonly int MAX_PIXEL_VALUE = 255;
        public static readonly int SCREEN_SIZE_X = 1024;
        public static readonly int SCREEN_SIZE_Y = 768;
        public static readonly int CAMERA_RESOLUTION_X = 752;
        public static readonly int CAMERA_RESOLUTION_Y = 480;
        public static readonly int CAMERA_PIXELSIZE_X = 6;
        public static readonly int CAMERA_PIXELSIZE_Y = 6;
        /// <summary>
        /// Computed at initialisation as 752 × 480 = 360960 pixels, so it must stay below the two
        /// resolution fields it uses.
        /// </summary>
        public static readonly int CAMERA_RESOLUTION_TOTAL = CAMERA_RESOLUTION_X * CAMERA_RESOLUTION_Y;
        /// <summary>
        /// The only const here, so it can be used where a compile-time constant is needed, and its
        /// value is built into callers when they compile.
        /// </summary>
        public const int MAX_REGISTER_WORK_GROUP = 32;

        /// <summary>
        /// Camera settings come as MAX_ and MIN_ pairs giving an allowed range, for example
        /// exposure time from 20 to 100000.
        /// </summary>
        public static readonly int MAX_CAMERA_EXPOSURE_TIME = 100000;
        public static readonly int MIN_CAMERA_EXPOSURE_TIME = 20;
        public static readonly int MAX_CAMERA_GAIN = 15;
        public static readonly int MIN_CAMERA_GAIN = 0;
        public static readonly int MAX_CAMERA_FRAME_RATE = 60;
        public static readonly int MIN_CAMERA_FRAME_RATE = 1;
        public static readonly int MAX_CAMERA_LIGHT = 16;
        public static readonly int MIN_CAMERA_LIGHT = 1;

        public static readonly int MAX_ANGLES = 180;
        public static readonly int MIN_MEASUREMENT_LENGTH = 5;
        public static readonly int ALIGNMENT_TEMPLATE_SIZE = 35;
        public static readonly int EDGE_MIN_THRESHOLD = 5;
        public static readonly int EDGE_MAX_THRESHOLD = 50;

        public static readonly int MAX_REGISTER_WORK_PARAM = 64;
        public static readonly int MAX_POLYGON_POINTS_COUNT = 20;  // 다각형 개수

        /// <summary>
        /// 1048576 is 1024 × 1024.
        /// </summary>
        public static readonly int MAX_TRANS_BUFFER_SIZE = 1048576;
        public static readonly int WORK_PARAM_COUNT = 32;

        /// <summary>
        /// These counts match the eight bytes each in START_CODE and END_CODE below.
        /// </summary>
        public static readonly int START_CODE_COUNT = 8;
        public static readonly int END_CODE_COUNT = 8;
        public static readonly int PACKET_DATAS_COUNT = 3;

        public static readonly byte[] START_CODE = { 0x3C, 0xFF, 0x00, 0xFF, 0x00, 0xFF, 0x00, 0x3E };
        public static readonly byte[] END_CODE = { 0x3C, 0x00, 0xFF, 0x00, 0xFF, 0x00, 0xFF, 0x3E };
        public static readonly byte[] INITIAL_MAC = { 0x58, 0xE8, 0x08, 0x00, 0x00, 0x01 };

        public static readonly int DEVICE_PORT = 8000;
        public static readonly int MAX_INPUT_PORT = 5;
        public static readonly int MAX_OUTPUT_PORT = 4;
        public static readonly int MAX_OUTPUT_LOGIC_SIZE = 1024;

        /// <summary>
        /// Matches 1 to 128 characters when the lookahead finds none of " &lt; &gt; ? * / \ |
        /// anywhere. Because both slash kinds are rejected, only a single name with no folder part
        /// passes; a colon is allowed.
        /// </summary>
        private static readonly Regex RegexValidPath = new Regex("^(?!.*[\\\"\\<\\>\\?\\*\\/\\\\\\|]).{1,128}$", RegexOptions.Compiled);

        /// <summary>
        /// 입력받은 경로의 유효성을 판단함.
        /// 유효하지 않은 경로의 세부적인 문제를 알아보려는거라면 CheckPathValidity(string path, out int brokenByteLength) 메서드를 사용해야 함.
        /// </summary>
        /// <param name="path">유효성을 검사할 판단</param>
        /// <returns>경로가 유효하면 true, 유효하지 않으면 false</returns>
        public static bool CheckPathValidity(string path)
        {
            // The byte length from the detailed overload is thrown away, and only its verdict is
            // returned.
            int brokenByteLength;
            return CheckPathValidity(path, out brokenByteLength);
        }

        /// <summary>
        /// 입력받은 경로의 유효성을 판단함.
        /// 유효하지 않은 경로의 세부적인 문제를 알아보기 위한 메서드.
        /// </summary>
        /// <param name="path">유효성을 검사할 경로</param>
        /// <param name="byteLength">경로의 utf-8 바이트 길이</param>
        /// <returns>경로가 유효하면 true, 유효하지 않으면 false</returns>
        public static bool CheckPathValidity(string path, out int byteLength)
        {
            // A name that is only an extension, such as ".txt", fails at once with byteLength set
            // to 0.
            if (System.IO.Path.HasExtension(path))
            {
                if (System.IO.Path.GetFileNameWithoutExtension(path) == string.Empty)
                {
                    byteLength = 0;
                    return false;
                }
            }

            // The limit counts UTF-8 bytes, not characters: a Hangul syllable takes three bytes,
            // so 100 of them pass the 128-character pattern but give 300 bytes and fail.
            byteLength = System.Text.Encoding.UTF8.GetBytes(path).Length;

            // A one-byte name such as "a" is rejected even though it matches the pattern; "ab"
            // passes.
            return (RegexValidPath.IsMatch(path) && byteLength != 1 && byteLength <= 256);
        }

        // 경로 확인 후 생성
        public static void CheckAndCreateBasicDirectories()
        {
            // Each folder is created only when missing, and CreateDirectory also makes missing
            // parents, so PROGRAM_LOG_PATH brings LOG_PATH with it. The Doc, ResultImage,
            // SetupFile and CheckDevice folders are not made here.
            if (!System.IO.Directory.Exists(USER_FOLDER_PATH))
                System.IO.Directory.CreateDirectory(USER_FOLDER_PATH);
            if (!System.IO.Directory.Exists(IMAGE_PATH))
                System.IO.Directory.CreateDirectory(IMAGE_PATH);
            if (!System.IO.Directory.Exists(WORK_PATH))
                System.IO.Directory.CreateDirectory(WORK_PATH);
            if (!System.IO.Directory.Exists(PROGRAM_LOG_PATH))
                System.IO.Directory.CreateDirectory(PROGRAM_LOG_PATH);
            if (!System.IO.Directory.Exists(SYSTEM_PATH))
                System.IO.Directory.CreateDirectory(SYSTEM_PATH);
            if (!System.IO.Directory.Exists(SAMPLES_PATH))
                System.IO.Directory.CreateDirectory(SAMPLES_PATH);
            if (!System.IO.Directory.Exists(TEMP_PATH))
                System.IO.Directory.CreateDirectory(TEMP_PATH);
        }
    }
}
