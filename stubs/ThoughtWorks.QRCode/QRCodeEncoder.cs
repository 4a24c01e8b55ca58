// 替身（stand-in）：ThoughtWorks.QRCode 的 QRCodeEncoder，只含网站用到的成员；编码由 QRCoder 完成。
using System.Drawing;
using QRCoder;

namespace ThoughtWorks.QRCode.Codec
{
    public class QRCodeEncoder
    {
        public enum ENCODE_MODE { ALPHA_NUMERIC, NUMERIC, BYTE }

        public enum ERROR_CORRECTION { L, M, Q, H }

        public ENCODE_MODE QRCodeEncodeMode { get; set; } = ENCODE_MODE.BYTE;

        /// <summary>每个模块的像素数</summary>
        public int QRCodeScale { get; set; } = 4;

        /// <summary>二维码版本（内容放不下时自动增大）</summary>
        public int QRCodeVersion { get; set; } = 7;

        public ERROR_CORRECTION QRCodeErrorCorrect { get; set; } = ERROR_CORRECTION.M;

        /// <summary>
        /// Ignores QRCodeEncodeMode, which ThoughtWorks.QRCode uses to choose the data encoding;
        /// here QRCoder chooses the mode from the content.
        /// </summary>
        public Bitmap Encode(string content)
        {
            using (QRCodeGenerator generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode(content, (QRCodeGenerator.ECCLevel)(int)QRCodeErrorCorrect, true, false, QRCodeGenerator.EciMode.Utf8, QRCodeVersion))
            using (QRCoder.QRCode code = new QRCoder.QRCode(data))
            {
                return code.GetGraphic(QRCodeScale);
            }
        }
    }
}
