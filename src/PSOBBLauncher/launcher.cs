/*
 * Stores, launches and picks game accounts for a Windows Forms launcher. Passwords are padded to
 * 48 ASCII bytes and run through a keyed Feistel cipher, then written as a binary registry value.
 * The cipher's round keys and substitution tables come from fixed tables mixed with the account
 * name, and decryption reverses the same steps and rejects non-ASCII output. A static helper
 * converts point fonts to pixels and shrinks a form's control tree when the primary screen's
 * working area is smaller than the design size. Multi-account support starts the game executable
 * with credentials in environment variables, or writes a tab-separated switch file, and a checkbox
 * dialog returns the accounts the user chose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace PSOBBLauncher
{
    // PSOBB 登录密码加密：使用固定初始盒子的 Blowfish 变种。
    // 密钥 = 账号去掉所有空格后的原始字节（ASCII），填入固定 48 字节缓冲区
    // （不满补 0x00，超过则按左侧截断）。
    public static class PSOBBPasswordCrypto
    {
        /// <summary>
        /// Both the plaintext and the key are forced to exactly this length, and 48 is a multiple
        /// of the 8-byte block, so Crypt covers every byte in six blocks.
        /// </summary>
        public const int BufferSize = 48;
        /// <summary>
        /// Key under HKEY_CURRENT_USER, and the name of the binary value that FillPasswordRegistry
        /// writes there.
        /// </summary>
        const string RegPath = @"Software\SonicTeam\PSOBB";
        const string PasswordRegkey = "Password";

        /// <summary>
        /// Pads the password to 48 bytes, truncating longer input, with any non-ASCII character
        /// becoming '?' under ASCII encoding, then encrypts in place with the account as key, so
        /// the result is always 48 bytes. Example: "abc" becomes 61 62 63 followed by 45 zero bytes
        /// before encryption, and the zero after the last character is the terminator
        /// DecryptPassword later looks for.
        /// </summary>
        public static byte[] EncryptPassword(string password, string account)
        {
            var data = PadTo48(password);
            new PSOBBBlowfish(MakeKey(account)).Crypt(data, false);
            return data;
        }

        // 解密存储的密码，失败时返回 null
        public static string DecryptPassword(byte[] blob, string account)
        {
            // An empty blob, which FillPasswordRegistry writes for an empty password, decrypts to
            // null rather than to an empty string.
            if (blob == null || blob.Length == 0) return null;
            var data = new byte[BufferSize];
            // Blobs longer than 48 bytes are cut. Shorter ones leave the remaining bytes zero, and
            // those zeros are decrypted along with the rest.
            Array.Copy(blob, data, Math.Min(blob.Length, BufferSize));
            new PSOBBBlowfish(MakeKey(account)).Crypt(data, true);
            // The plaintext ends at the first zero byte. A full 48-character password has no zero,
            // so the whole buffer is taken.
            int term = Array.IndexOf<byte>(data, 0);
            if (term < 0) term = BufferSize;
            // Decrypting with a different account gives a different key and usually some byte
            // above 0x7F, which this check turns into null. The check cannot catch every mismatch,
            // since wrong output can still fall entirely in the ASCII range.
            for (int i = 0; i < term; ++i)
                if (data[i] > 0x7F) return null;
            return Encoding.ASCII.GetString(data, 0, term);
        }

        // 把加密后的密码写入注册表（空密码写入空值）
        public static void FillPasswordRegistry(string account, string plaintextPassword)
        {
            byte[] enc = string.IsNullOrEmpty(plaintextPassword)
                ? new byte[] { }
                : EncryptPassword(plaintextPassword, account);
            // Registry.SetValue creates the key if it does not exist. The value is always
            // REG_BINARY, and it is zero-length for a null or empty password.
            Registry.SetValue(@"HKEY_CURRENT_USER\" + RegPath,
                PasswordRegkey, enc, RegistryValueKind.Binary);
        }

        /// <summary>
        /// Only the ordinary space character is removed before padding, so "ab c" and "abc" produce
        /// the same key. A null account is treated as an empty string.
        /// </summary>
        static byte[] MakeKey(string account)
        {
            return PadTo48((account ?? string.Empty).Replace(" ", string.Empty));
        }

        /// <summary>
        /// Encodes as ASCII and copies at most 48 bytes into a freshly zeroed buffer, so short
        /// input is zero-padded and long input keeps only its first 48 bytes.
        /// </summary>
        static byte[] PadTo48(string s)
        {
            var buf = new byte[BufferSize];
            if (!string.IsNullOrEmpty(s))
            {
                byte[] bytes = Encoding.ASCII.GetBytes(s);
                Array.Copy(bytes, buf, Math.Min(bytes.Length, BufferSize));
            }
            return buf;
        }
    }

    /// <summary>
    /// Cipher with an 18-word round-key array and four 256-entry substitution tables. They are set
    /// up Blowfish-style from fixed tables and a key, and Crypt then uses only the first six P
    /// words.
    /// </summary>
    internal sealed class PSOBBBlowfish
    {
        readonly uint[] p = new uint[18];
        readonly uint[][] sbox = new uint[4][];
        /// <summary>
        /// Aliases of the sbox rows: the key schedule writes through sbox[b] and F reads the same
        /// arrays through these names without a second index.
        /// </summary>
        readonly uint[] s0, s1, s2, s3;

        public PSOBBBlowfish(byte[] key)
        {
            // The rows must exist before they are aliased and before InitTables fills them.
            for (int i = 0; i < 4; ++i) sbox[i] = new uint[256];
            s0 = sbox[0]; s1 = sbox[1]; s2 = sbox[2]; s3 = sbox[3];
            // The fixed tables are loaded first because the key is XORed into P afterwards and the
            // schedule below reads them.
            InitTables();

            // 循环取 key 字节组装 uint，依次异或进 P 数组
            for (int i = 0; i < 18; ++i)
            {
                // Key bytes are packed big-endian, with the first byte in the top position. The
                // index wraps modulo the key length, so with the 48-byte key from MakeKey the
                // words for P[12] to P[17] repeat those for P[0] to P[5].
                uint d = 0;
                for (int j = 0; j < 4; ++j)
                    d = (d << 8) | (uint)key[(i * 4 + j) % key.Length];
                p[i] ^= d;
            }

            // The chain starts from l = r = 0, and each call's output is the next call's input. P
            // is filled first with 9 calls, then the four tables with 512 calls, and the table
            // fill already uses the new P values. Changing this order changes every derived key.
            uint l = 0, r = 0;
            for (int i = 0; i < 18; i += 2)
            {
                Encrypt16(ref l, ref r); p[i] = l; p[i + 1] = r;
            }
            for (int b = 0; b < 4; ++b)
                for (int i = 0; i < 256; i += 2)
                {
                    Encrypt16(ref l, ref r); sbox[b][i] = l; sbox[b][i + 1] = r;
                }
        }

        // 写死的固定初始 Blowfish 盒子
        void InitTables()
        {
            // The decoded bytes are read as 18 little-endian words, and each word is remixed
            // before it is stored in P.
            byte[] pBytes = HexToBytes(
                "D2DE0C64CFF76CCAFB95BCC7A3600D7D88AD23CFDC62FB8FCCA53D6CD6D6FC6B" +
                "DF92F46365BE2EE36D6B74C3343970C5CE0B94DC92080E59E81394EAE73DB1F4" +
                "FC935850E396D6E3");
            for (int i = 0; i < 18; ++i)
            {
                // Worked example: v = 0x11223344 gives sw = 0x4433 (the two low bytes swapped), ch
                // = 0x1122 ^ 0x4433 = 0x5511, and P = 0x55114433.
                uint v = BitConverter.ToUInt32(pBytes, i * 4);
                uint sw = ((v & 0xFF) << 8) | ((v >> 8) & 0xFF);
                uint ch = (v >> 16) ^ sw;
                p[i] = (ch << 16) | sw;
            }
            byte[] sBytes = HexToBytes(
                "D63FC75C8E2A57190E32AD1E333B91290461C0056E31A1C5A7826D458977985A" +
                "97AADCBF13440923F700B17024F518EFB132269B50A47A1A19553536ADC28F1A" +
                "176A3DE1AFF64AC773FC71B78C2A338C102C79136F6107A7E48CD169C244B74B" +
                "4B58DA74646518C2FD6BF9BE9E2FF49F904233F603912474CCCCD5C0F295C2AC" +
                "73D4B47BA25347BA9F6E804621B38E7FE63F8016BCD21F89738321E707F2CD82" +
                "E379988142E7CDB0430816A9736F3314A2510BFC1738D12F34411C23C951A8BE" +
                "BF5D8B1B75A825B2C47ECC6BEF665CCC896EC0B5769947DCD04E981BC170BD35" +
                "263FC78EFBD35EC8F3CFA2939F88C1C0A605C4744238BAB4529AA862D1730385" +
                "5E01ADA86A94874085C9811EEE8F27E005EC386D8A154EBFDD2BE36363815717" +
                "74C86198CFD45E534A4A67E06C3B23A2E37435526895D135F9AF4702A5F22BED" +
                "C64C401A2CA50057FC47583FFCF939915A9821873B49A017D4A033F3FF119448" +
                "DBF42ED960C9501EF65737831B0CC0BB298F55013580056845267DDB67A6115D" +
                "6026E0AE74545B3F799ECFE374650E8E6FEC4C2EB0EB00B9C103F730E4CE3EE7" +
                "CB697D908D6485B7E1BB57EEB02C86A0C5E142E921027D2CF74554DF9FACC8D8" +
                "4156F022AC5E293EAA8F131E4DF69835699719DA6DC457F1C571A17CB91D3094" +
                "520DC9FDA328713806C8D741AB0D19D3857ACD3AE3BB3EE8572C3214425B8426" +
                "CB49CDB2242BD2E48919C12396D9FCE43DADC30F0C687AE1D8F8F0F4140D3572" +
                "3376744C103B63C98B61C3FE1CDDE8FDF4ED6993D7CEAEC8490516E74C58BD75" +
                "461845F01C42FBCE0587FC50AE4376D6E8FD0A97BADEF809ADEA826E47B9CE80" +
                "07E3AF512F3F7B727B282BB23AF077F07801674BDE2D941FFFEAAF37E3CD69E5" +
                "1DD18DB7D107836EC657CE957644E3C0D162A52C61D173639898542EC67EF4C6" +
                "E46B2A4A70DD98687C4A95FFD03C038FE8C864CD7B7D0A3C957D05A3E038D4EC" +
                "3A3611C114D24FB9FE4D227F91A442F0FC89149FC93DE775714FA01E85268FA36" +
                "1AFA78BDF33BF8D5DD0AC4E0E9BEF3C9FFE049690995DB6BA14CBBB413AFC06D" +
                "E7653E159BCD9978A6118830C0CB12D1FFC3637D836816EB50D477ED2AE0DC62" +
                "F53195AA84A0998A2FE30E885066A128FB9762B91F278A374B46FD3209184A32" +
                "A246878A23E74874F91741D8C9941B3605BB4D52EDD97CDC394EF9C7B0C7D908" +
                "57296AA352B0C2C0B482D855C45B7AF910AB40FC69A01DE86AA85F24B21AFB5D" +
                "8A9E394DE82CC6130E32C59EF3E94243F1189C673FEA768E0CA85CEB7D57794B" +
                "861E17E1B6B4F1CF17310ADF8FFA9FB22CEA511F37ABE197AD446865BE492DDC" +
                "889B0A5A718DB0567FB15D9525E54AE33838B7374E051E324F346D8AE854C4CA" +
                "F5E701F0C97653C52A640B576553508F252FD8893FA76116A40D204C7173EA54" +
                "164FBC512C26FD3C9C05A5CC232C9E267742AD2064B1DAD4A3530DCEA40F6090" +
                "933061BA2B7770745280FE3E6D56EB1BF6A7B8923C22E1E5CACB0CF32F297029" +
                "DF8567F9104F5A39171847C03B9D4619026EE25267AF758FE27D5C2BEAF2381E" +
                "642FF7D4B107295F6E9D815C808F923DCA45611836E81F8EC72A9AEFBEC9590A" +
                "DAFD7FD866F15AAADC306333D34215BD9F0D013BF8A09A9F144295256A2D276B" +
                "5A059E20DD8754679FC3D8B836FA7B953CD68F15BA509065264E998D93278B1C" +
                "9CB908A739522C017692617245F05200D9BF7AAEB93D3E0070B2C28BE3BAF638" +
                "FAED99F5C5E32A0AC229B758228B0AB5CE556AA9EAA02A31900E495C9E3411F5" +
                "D604B168160CD3077666FF4B7DBFD66CE8A73AEFFB3A9645F79CB76E4B071860" +
                "7DF6F94DC12070F1A28BE1411E401EE9FC47354352457DD9BD88361136994D8F" +
                "96FA6CCBEA9D539187D1A3B965D2BA7308E1E114067B2DADEB3643F1A5E69D14" +
                "896A1330A63DC319456F3F574D61EB94390FE065B4E9EBEAB6A42DAEC5550535" +
                "E262B0D03B143EFB1F4EDB7F51826AA1800D0A3CC42A2EF557FD449C2772656D" +
                "AEE417DA53ABF40EA8E5B13DAD1BE5D8A68BC99613B07FE8E2AE63436D32551A" +
                "6A970DCB4522C29602F7E2C1F7F6404C489198A4492A6EB97384AA5D0D4C0FA5" +
                "B2047AD13C094F7230A3CCDAC7196BAA6AE1E8D3EE8E20D30E7BE9FA38406FA0" +
                "461D94242CE970EA674836988827DEF72DE90F587F99968EC58FD1B74B2B438A" +
                "E508A08B01321AE95F24CE6BEF967BBC07BA7DFEA818459B867E2133310EBA7D" +
                "ADDA67CED6C834A18C689BFAE9DBEBF3AE34FA49831BEA084AF12EDE36B97205" +
                "BAA5447880C937250858DB6E9582553405F0F233590BDC082342F67BF619AA8D" +
                "C88A24A7AC64520E69A9BC5F97D33A0707285E15DFF3DFD12EC01E366AEFF509" +
                "CE8DF89146E8C76870DA10AF1EE2FFEEEA2B3616F1EA3D5F2B98977B1C3F50F9" +
                "4C1F129B011D077840BC1EC5017936F8F2AB670FECE83BBB27E495FD66676F10" +
                "457785D0B985C86C29E24F0DB44E8AA528ED24CE9AD93DA8C9066D9DCFDB9A47" +
                "176AE1F073D5196B67CF09822B2137CE7FF051F483B90FFBBDBD0C8B52EE5A60" +
                "AC17B7DF7D2E0AFC89CB701F9258257B3410CE46AE2C7B5EF8662A4128D137BB" +
                "36126434E12C8C99B37BEE40DE1AE34CBF4AF59276CD2DAB861955C52046B4D8" +
                "25F95101887AD8A4328AF4AF7514CB981F16F752EF201E7EE2704A709456552A" +
                "B3C4C2E57AFE733428FDCCC13CAB3B8F3C322911A4474F090C8E148532610AEF" +
                "2A777C94967E72FC2134575F96DA8A2B7F6127305E1A4CCCD96FBACB2A9A9A06" +
                "DAF7F234DEBB74572583E0C91590C4630832497B24175A43BD576BF2B786C6C5" +
                "06AA738EC9F2E71071507E7B202420E4E15A49587DAF6621854FD3DF533ABD72" +
                "C06138E2EE2EE2CA6E6540B3AC073D00E673F3D3A0F09DB2DAB73CB11C20C217" +
                "794FC79CE66DB563A57077640036DC5E7506F0D2A1F910F9B69F516B03C12631" +
                "BF815002BCC22FCBAC494653451641DC5C33386D9D565650B2002C96EAAA78E8" +
                "63D8BA215EF229F34E8809E11D63119ED9550D20876E5DC7AD154BE777B5BB71" +
                "5C753FFF3E61F6DE8E1F1F4B1497750B43D150C1CAD807E261079A527BE3DAD8" +
                "FA2657A1B77619389C00C57AA12348DE0D28FA67027B7DADC3E302A36E97764E0" +
                "13F916D94E27091D329AE42E05641EC996AB7422D8FDD5D07BB23D1839E11303" +
                "F683D0D11CCCA49431F32FB00A618F0F2C47A1D7448F61AB4E2925BF15694DD0" +
                "33E9FC0A4A4532A7C3BDA07C41E7A507E26B73939385E1CAA32B4B13879C6831" +
                "1A43A14588E8B18B86ABF1622C835AEAE174B73C7634F349AA92161243BBDEB3" +
                "304B93ED3E1E55922F837E4ADFE773EBB5510E79C4A0EFDF4A8008F0E50E774A" +
                "31353FCCAB2C9EE4F1C240794A76E951E747E94D1A2652E89E0A8C12D2E523E5" +
                "094E95F0F91ACD978FB423DC7D1A5ACF67D4C4D301138AE00AA430A1409BDC9F" +
                "FB2B107F9B425A385E02B05E21D358DB9B19CDBDE93867F4B163D051FC2FF796" +
                "00C156379995A7932BE1A9B12AC440CAD512A84E412A71162B2455D70A1E3C70" +
                "7F9B06C8E6B3F7A12A595AA28C4384D65F77BCD70BB8A981AD9B08CCE98D0DC9" +
                "8CB5C8C17559B397B9395B26C5F2BFB56E25B4915867718419BE6FF61965301945" +
                "CE08BE7A35F2115CC03F1DE9C630A3FD637766D2D5FD906F0B1186FD2E1F210A" +
                "D998ECDD8EAE178EE8A2D9256DDF19C583B7820B88FF12C6F03B9C84D62B7AB0" +
                "547361790B029EE8A8EBBFD4D72E348E438FE9334BF12F50FEE66E6A98BF3A99" +
                "03A1FFB0C527A08CBB3AD4F8ED862E171ED065A8F4381A79AE0D8F74891C9537" +
                "3EEB3BD7E7BF2AC1C64E00F67E8736BC3C5AC83060117CA8B7D5D9844D524FE0" +
                "E323A77F0978572EC9FEC5B04D7EC0D2663B11F5DE2D4B0CD83E7F08A41381E8" +
                "5E0D2ED06AAD2624545AE7F8DE2BA77D6A44558A26FCBD009D5DB5D1103712760" +
                "F27862CF23826ECBFFF51AA82943B67D68DEF807C8F1F53125C1156AE8607D0C" +
                "C9CF6CB294DA8F30F8A2D33F2F034705D27FD948FDAFA36C75AE460CBB4A9C57" +
                "41EC55ACC53378453ECD98954827833A40B137565077583EC3532A7A21DDE5E3" +
                "B7A4ED86FABDA7E8B6F95429939AF7F5FD4C4E76ABF3D7C25E4A115E35EC521B" +
                "30B1B40880E8B3E05B708985ED2F53EF39F64BDA089830FDBFFC90444A31E6EC" +
                "370BBBAE99B0025932A0EFD5057F5B6CAA4660DC09E7D055F1B6B5A8AC877D1E" +
                "357D8B709BCD3A4EBB7E73F7F07F424DCF854CFE525F5AE52D02640C73073275" +
                "EFD537732CE9206BDCAE08B4CCF1F85F23A7CCCB8F24BC53828DB2927BD3CA07" +
                "0C58D29D91C9355AC53315EB35C00457FCAF8318E863956BF6899B87B928C9F8" +
                "697F2AFC822ACB57AE9F799E1C4636EF5119B6F6E31B0250BDCBF370E3C3DAB6" +
                "022FEE4F5C79581403DC1C68D610EC701889D1381C130B7CFEEE13DF21907EDC" +
                "4D9A3914C6EFD31714BB0D12F88A1C0DA951BF464C7A792B1E8C3B98A8CCB465" +
                "403635165C85777CAF6234955FA81DB0A853C29449F62227406D3792A87FDE97" +
                "9CC5957AFBDBB5356A74FC6A1251353BF33F408C4FC73BE1DC6D395A02D42F99" +
                "3DA4AD4072894B66366A1C983136C0BCFFCC66EBE2EEC77DF3E705D6D06B57BC" +
                "66B32E74EC505E6E6EB9ACFF5A5B20A6C3DC0E82B57C59521F005FF75CCE7BC5" +
                "4547A1C43ED738DFF3557139FA6DF2233BED301578DE1C6278247B8927F183B5" +
                "0178F08BFFE8C3769B97853698028C4B66E0978AEF6375211F83D9F65725290D" +
                "D905B6B0EF6D4458AE9029BA86C337732852992897CDACE3F92D266709825E69" +
                "7348DC5043EB68DBEB1F9AE2B175ACCC33084DE3D575865F06758FF218E2DF9F" +
                "300C2CFF46C155041131DCD61F455636CAD2C84BF925E704E271DFD44EEB479F" +
                "D0577177440F20BA470C03216266BE9DAD3BDC9EBE890D4E33B300A53B4E5FD6" +
                "DBA2D8E643A264F4CB13E0A7D7C01B69F5522A7B1447FFFFC72DF6A2FF62EF9C" +
                "6AE20AD11654AADF64A093A5BAABEB2035375DF66BB130B49A2BA61CFEA619CB" +
                "273EE669A50DABD8080CADA169231C0EFFA09608965FC6CA33FF2EF5F99B5EA9" +
                "8CECDE0D7661612A7E577BC82D1A669D7C766CC5EDA2C077304C76C4BE87701B" +
                "D8BAA75100D8C16F02B299222A77B8280BB506C06F0F64B615A6AE5AF2378AA7" +
                "D06E6EE01BF6817085B22F4C21C82036AFBA777A7A511E10976897C0977BF4F5" +
                "C074F00E951CBF084EC73CCE81D00A8542A2590A80945805FFA5D199BC2E6BFF" +
                "9CFF5BF2D520048379C8FCD7D34C0A94D97886D6A8D42F47EB4CA661EA54AC51" +
                "0A225C7634F5D461AFF1BB33E81D558000E5ACE183C8CD9D7C416DA244EF65AE" +
                "C5A9FD12C91D1F22BB10B3B4D18DAD6DB8222AD9ED2E5DC139D787FA2BE27B05" +
                "7B924E4DAE08FABE31AA249C3493DDAEF74D49B5388C327F0B997E939578E02D" +
                "6088F0B1F8D086425631861219BD33294D8CAF6EB3B53597321FB4BDA0ED4C2A" +
                "FE6F995DBA9B06B1C1F1B12AFBA361BDC8CFDF913391ACB3B86CBAD34BD7A454" +
                "8DA2941584F6C1585DD96F32403E11E1ED4828FB4C34CFB242135260B6C5731C" +
                "E958CCADAA842154EB56AF789D9E3A51E0C5CE83F97971DE9E6DFB81629E2050" +
                "B5B06C9BD57EFCCB27C53751C131193CA41C1E1706EF22B970F7A9DF58C22306" +
                "1E6198E21694A7450C31BBFD5A27B4BA19F5CF26788F69AE1B8DF257A77284E0" +
                "0A2649692FB84A2A82D475D952106BDCEF0E9B18798C11078BFF9915D26");
            // Reads 1024 little-endian words, four bytes each. idx >> 8 picks the table and idx &
            // 0xFF the entry, so idx 300 lands in table 1, entry 44.
            for (int idx = 0; idx < 1024; ++idx)
                sbox[idx >> 8][idx & 0xFF] = BitConverter.ToUInt32(sBytes, idx * 4);
        }

        // 初始 P[0] 的值
        internal static uint InitialP0()
        {
            // Recomputes the first P word with the same byte swap and XOR as InitTables, without
            // building an instance or running a key schedule.
            byte[] pBytes = HexToBytes(
                "D2DE0C64CFF76CCAFB95BCC7A3600D7D88AD23CFDC62FB8FCCA53D6CD6D6FC6B" +
                "DF92F46365BE2EE36D6B74C3343970C5CE0B94DC92080E59E81394EAE73DB1F4" +
                "FC935850E396D6E3");
            uint v = BitConverter.ToUInt32(pBytes, 0);
            uint sw = ((v & 0xFF) << 8) | ((v >> 8) & 0xFF);
            return ((v >> 16) ^ sw) << 16 | sw;
        }

        /// <summary>
        /// Two hex digits make one byte. An odd trailing digit is dropped by the integer division,
        /// and a non-hex pair makes Convert.ToByte throw FormatException.
        /// </summary>
        static byte[] HexToBytes(string hex)
        {
            var data = new byte[hex.Length / 2];
            for (int i = 0; i < data.Length; ++i)
                data[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return data;
        }

        /// <summary>
        /// Splits x into four bytes, most significant first, one per table, and combines them as
        /// ((s0 + s1) ^ s2) + s3, with unchecked 32-bit wraparound on the additions.
        /// </summary>
        uint F(uint x)
        {
            return unchecked((s0[x >> 24] + s1[(x >> 16) & 0xFF]) ^ s2[(x >> 8) & 0xFF]) + s3[x & 0xFF];
        }

        /// <summary>
        /// Sixteen-round Feistel used by the constructor's key schedule. P[0] whitens the incoming
        /// left half, P[1] to P[16] each key one round, and P[17] whitens the final left output. t
        /// and y carry the previous and current half between rounds.
        /// </summary>
        void Encrypt16(ref uint l, ref uint r)
        {
            uint t = l ^ p[0];
            uint y = F(t) ^ p[1] ^ r;
            // Rounds 2 through 16 inclusive: 15 iterations plus the first round above make 16.
            for (int i = 2; i <= 16; ++i)
            {
                uint z = t ^ F(y) ^ p[i];
                t = y; y = z;
            }
            l = p[17] ^ t;
            r = y;
        }

        // 按 8 字节一块原地加密或解密
        public void Crypt(byte[] buffer, bool decrypt)
        {
            // Only whole 8-byte blocks are processed. A remainder of 1 to 7 bytes is left
            // unchanged, and a buffer shorter than 8 bytes is not touched at all. Halves are read
            // with BitConverter in machine byte order.
            for (int off = 0; off + 8 <= buffer.Length; off += 8)
            {
                uint l = BitConverter.ToUInt32(buffer, off);
                uint r = BitConverter.ToUInt32(buffer, off + 4);
                uint l1, r1;
                if (decrypt)
                {
                    // Runs the four encryption rounds backwards, from P[5] down to P[0]. l ^ P[5]
                    // recovers u, and the next steps recover z, then y, then t, so decrypting an
                    // encrypted block with the same key returns the original block.
                    uint t = l ^ p[ 5];
                    uint y = r ^ F(t) ^ p[ 4];
                    uint z = t ^ F(y) ^ p[ 3];
                    uint u = y ^ F(z) ^ p[ 2];
                    r1 = F(u) ^ p[1] ^ z;
                    l1 = u ^ p[0];
                }
                else
                {
                    // Four rounds keyed by P[0] to P[3], with P[5] and P[4] whitening the left and
                    // right outputs.
                    uint t = l ^ p[ 0];
                    uint y = F(t) ^ p[ 1] ^ r;
                    uint z = t ^ F(y) ^ p[ 2];
                    uint u = y ^ F(z) ^ p[ 3];
                    l1 = u ^ p[ 5];
                    r1 = z ^ F(u) ^ p[ 4];
                }
                // Writes the results back into the caller's array, in the same byte order as the
                // reads.
                Array.Copy(BitConverter.GetBytes(l1), 0, buffer, off, 4);
                Array.Copy(BitConverter.GetBytes(r1), 0, buffer, off + 4, 4);
            }
        }
    }

    // 把已启用 DPI 感知的窗口（ClientSize 为 96 DPI 设计尺寸）适配到当前显示器：
    // 工作区小于设计尺寸时等比例缩小整窗，字体设为像素大小使 DPI>100% 下字号一致
    internal static class DpiScale
    {
        /// <summary>
        /// The DPI at which the forms' ClientSize values and point font sizes are laid out.
        /// </summary>
        const float DesignDpi = 96f;

        /// <summary>
        /// Call this after all controls have been added so every one is reached. The root is
        /// converted before its children, so a child that inherits the parent's font then reports a
        /// pixel font and is skipped, which keeps the inheritance.
        /// </summary>
        internal static void LockFontsToPixels(Control root)
        {
            LockFont(root);
            LockChildren(root);
        }

        static void LockChildren(Control root)
        {
            foreach (Control c in root.Controls) { LockFont(c); LockChildren(c); }
        }

        static void LockFont(Control c)
        {
            Font f = c.Font;
            // Only point-sized fonts are converted, so calling this a second time changes nothing.
            if (f == null || f.Unit != GraphicsUnit.Point) return;
            // Example: 9 pt becomes 9 × 96 / 72 = 12 px, which stays 12 px at any system DPI
            // instead of growing with it.
            float px = f.Size * DesignDpi / 72f;
            c.Font = new Font(f.FontFamily, px, f.Style, GraphicsUnit.Pixel);
        }

        /// <summary>
        /// Returns the factor that was applied, or 1 when the form was left unchanged.
        /// </summary>
        internal static float FitFormToScreen(Form form)
        {
            Rectangle wa = Screen.PrimaryScreen.WorkingArea;
            // The factor is the smaller of the width and height ratios, capped at 1 so a large
            // screen never enlarges the form. Math.Max(1, ...) avoids dividing by zero for an
            // empty client area. Example: an 800×600 client on a 1366×560 working area gives
            // min(1, 1.71, 0.933) = 0.933.
            float s = Math.Min(1f,
                Math.Min((float)wa.Width / Math.Max(1, form.ClientSize.Width),
                         (float)wa.Height / Math.Max(1, form.ClientSize.Height)));
            float forced;
            // A PSOBB_TEST_SCALE value that parses under the invariant culture and lies in (0, 1]
            // replaces the computed factor. Values outside that range, or an unset variable, are
            // ignored.
            if (float.TryParse(Environment.GetEnvironmentVariable("PSOBB_TEST_SCALE"),
                NumberStyles.Float, CultureInfo.InvariantCulture, out forced) && forced > 0 && forced <= 1)
                s = forced;
            // A factor within 0.001 of 1 counts as no scaling, and the form is not touched.
            if (s >= 0.999f) return 1f;
            ScaleTree(form, s);
            // Size limits are cleared first so the smaller ClientSize set below is not clamped by
            // an earlier minimum.
            form.MinimumSize = new Size(0, 0);
            form.MaximumSize = new Size(0, 0);
            // Continuing the example, 800×600 at 0.933 becomes 746×560, since the cast truncates.
            form.ClientSize = new Size((int)(form.ClientSize.Width * s), (int)(form.ClientSize.Height * s));
            return s;
        }

        /// <summary>
        /// Child positions are relative to their parent, so scaling Left, Top, Width and Height by
        /// the same factor at every level keeps the layout proportional. The root itself is not
        /// resized here. Pixel fonts shrink with a floor of 1 px, but point fonts are skipped, so
        /// they must be converted by LockFontsToPixels beforehand to be scaled.
        /// </summary>
        static void ScaleTree(Control root, float s)
        {
            foreach (Control c in root.Controls)
            {
                c.Bounds = new Rectangle((int)(c.Left * s), (int)(c.Top * s), (int)(c.Width * s), (int)(c.Height * s));
                Font f = c.Font;
                if (f != null && f.Unit == GraphicsUnit.Pixel)
                    c.Font = new Font(f.FontFamily, Math.Max(1f, f.Size * s), f.Style, GraphicsUnit.Pixel);
                ScaleTree(c, s);
            }
        }
    }

    // 多账号同时启动：经环境变量把凭据传给游戏实例，经 psocn_switch.txt 切换账号。
    public static class MultiOpen
    {
        public const string EnvUser = "PSOCN_MULTI_USER";
        public const string EnvPass = "PSOCN_MULTI_PASS";
        /// <summary>
        /// Name of the switch file, created in the game directory.
        /// </summary>
        public const string SwitchFile = "psocn_switch.txt";

        /// <summary>
        /// Returns false, without starting anything, for an empty or "空" account. It also returns
        /// false, with a log entry, for a missing executable or a failed start. It returns true
        /// once the process starts and does not wait for it.
        /// </summary>
        public static bool LaunchWithAccount(string gameDir, string account, string password)
        {
            if (string.IsNullOrEmpty(account) || account == "空") return false;
            string exe = Path.Combine(gameDir, "psobb.exe");
            if (!File.Exists(exe)) { WriteLog.Log("多开", "未找到包装器: " + exe); return false; }
            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = exe,
                    WorkingDirectory = gameDir,
                    UseShellExecute = false
                };
                // These variables reach the child because UseShellExecute is false. The child gets
                // the launcher's environment plus these two, and a null password is passed as an
                // empty string.
                psi.EnvironmentVariables[EnvUser] = account;
                psi.EnvironmentVariables[EnvPass] = password ?? string.Empty;
                // Process.Start may return null. Disposing the returned object releases the handle
                // only; the game keeps running.
                Process.Start(psi)?.Dispose();
                WriteLog.Log("多开", "已启动账号 " + account + " 的游戏实例（凭据经环境变量传递）");
                return true;
            }
            catch (Exception ex) { WriteLog.Log("多开", "启动 psobb.exe 失败: " + ex.Message); return false; }
        }

        /// <summary>
        /// Overwrites the file with one tab-separated line: from account, to account, password,
        /// tick count. An empty from account is written as "*" and a null password as empty.
        /// Example: from "" to "acc2" with password "pw" at tick 123456 gives
        /// "*\tacc2\tpw\t123456". The tick count makes repeated writes for the same accounts
        /// differ.
        /// </summary>
        public static bool SwitchAccount(string gameDir, string fromAccount, string toAccount, string password)
        {
            if (string.IsNullOrEmpty(toAccount) || toAccount == "空") return false;
            try
            {
                string line = (string.IsNullOrEmpty(fromAccount) ? "*" : fromAccount) + "\t" + toAccount + "\t"
                    + (password == null ? string.Empty : password)
                    + "\t" + Environment.TickCount;
                File.WriteAllText(Path.Combine(gameDir, SwitchFile), line);
                WriteLog.Log("多开", string.Format("已写入切换文件：{0} -> {1}",
                    fromAccount ?? "*", toAccount));
                return true;
            }
            catch (Exception ex) { WriteLog.Log("多开", "写入切换文件失败: " + ex.Message); return false; }
        }
    }

    // 账号多选弹窗：复选框选择要启动的账号
    internal class AccountPickerForm : Form
    {
        readonly CheckedListBox list;
        /// <summary>
        /// Kept in the same order as the list items, so a checked index maps straight back to its
        /// account pair.
        /// </summary>
        readonly List<KeyValuePair<string, string>> accounts; // Key=账号, Value=密码
        /// <summary>
        /// Null until the dialog closes. After that it holds the checked pairs for OK, or an empty
        /// list for any other close.
        /// </summary>
        public List<KeyValuePair<string, string>> Selected; // 确定时为勾选的账号，否则为空列表

        public AccountPickerForm(List<KeyValuePair<string, string>> accounts, int defaultIndex)
        {
            this.accounts = accounts;
            Text = I18N.T("选择要启动的账号");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false; MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(280, 240);
            ShowInTaskbar = false;
            list = new CheckedListBox();
            list.CheckOnClick = true;
            list.HorizontalScrollbar = true;
            // Accounts without a stored password get a suffix and start unchecked, except that a
            // single account is always pre-checked.
            for (int i=0;i<accounts.Count;++i)
            {
                string item = accounts[i].Key;
                if (string.IsNullOrEmpty(accounts[i].Value)) item += "  " + I18N.T("(未存密码)");
                int idx = list.Items.Add(item);
                if (!string.IsNullOrEmpty(accounts[i].Value) || accounts.Count == 1)
                    list.SetItemChecked(idx, true);
            }
            // defaultIndex only highlights a row and does not change any check; out-of-range
            // values are ignored.
            if (defaultIndex >= 0 && defaultIndex < list.Items.Count) list.SelectedIndex = defaultIndex;
            list.Bounds = new Rectangle(10, 10, 260, 170);
            Controls.Add(list);
            var all = new Button(); all.Text = I18N.T("全选"); all.Bounds = new Rectangle(10, 190, 70, 26);
            all.Click += (a,b)=>{ for (int i=0;i<list.Items.Count;++i) list.SetItemChecked(i, true); };
            Controls.Add(all);
            var none = new Button(); none.Text = I18N.T("全不选"); none.Bounds = new Rectangle(90, 190, 70, 26);
            none.Click += (a,b)=>{ for (int i=0;i<list.Items.Count;++i) list.SetItemChecked(i, false); };
            Controls.Add(none);
            var ok = new Button(); ok.Text = I18N.T("启动"); ok.Bounds = new Rectangle(200, 190, 70, 26);
            // This is the only button that closes with OK. Closing the window any other way leaves
            // Selected empty.
            ok.DialogResult = DialogResult.OK;
            Controls.Add(ok);
            AcceptButton = ok;
            // Fonts are locked after every control exists, so the list and all buttons are
            // converted.
            DpiScale.LockFontsToPixels(this); I18N.Apply(this); I18N.ApplyFont(this);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // The list is rebuilt from CheckedIndices in list order. Example: with rows 0 and 2
            // checked, it holds accounts[0] and then accounts[2].
            Selected = new List<KeyValuePair<string, string>>();
            if (DialogResult == DialogResult.OK)
                for (int i=0;i<list.CheckedIndices.Count;++i)
                {
                    int idx = list.CheckedIndices[i];
                    Selected.Add(accounts[idx]);
                }
        }
    }
}
