/*
 * Holds every translated UI string as an English and Vietnamese pair under a fixed key. The Loc
 * indexer looks a key up here and returns the Vietnamese text when the language is "vi" and the
 * English text otherwise. A key that is missing from the table comes back unchanged, so a typo
 * shows the key itself on screen instead of throwing. Texts with numbered placeholders such as {0}
 * are filled in by Loc.T(key, args) through string.Format. Both languages of a key must therefore
 * use the same placeholder numbers, and callers must pass enough arguments for them.
 */
using System.Collections.Generic;

namespace ZipRar.Localization
{
    /// <summary>
    /// Only Loc reads this table, and it is built once when the class is first used. Adding a third
    /// language would need a third tuple element here and a matching branch in the Loc indexer.
    /// </summary>
    internal static class Strings
    {
        /// <summary>
        /// The tuple names En and Vi come from the declared field type, which is why Loc can read
        /// pair.En and pair.Vi. Keys are compared case-sensitively, so "Ok" would not find "OK".
        /// Each entry is set through the indexer, so a repeated key does not throw; the later entry
        /// silently replaces the earlier one. Placeholder counts matter: "CompressDone" uses {0} to
        /// {3} in both languages, so it needs four arguments. Passing only three makes
        /// string.Format throw a FormatException. "OtherLanguage" holds the name of the language
        /// not in use, so the English UI shows "Tiếng Việt" on the language switch.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, (string En, string Vi)> All =
            new Dictionary<string, (string, string)>
            {
                // Home
                ["Compress"] = ("Compress", "Nén"),
                ["Extract"] = ("Extract", "Giải nén"),
                ["Test"] = ("Test", "Kiểm tra"),
                ["Open"] = ("Open", "Mở"),
                ["Close"] = ("Close", "Đóng"),
                ["Settings"] = ("Settings", "Cài đặt"),
                ["About"] = ("About", "Giới thiệu"),
                ["OtherLanguage"] = ("Tiếng Việt", "English"),

                ["HomeTagline"] = ("Compress and extract files. Free, with no ads.", "Nén và giải nén tệp. Miễn phí, không quảng cáo."),
                ["HomeCompressTitle"] = ("Compress files", "Nén tệp"),
                ["HomeCompressHint"] = ("Create ZIP, 7Z or TAR", "Tạo tệp ZIP, 7Z hoặc TAR"),
                ["HomeOpenTitle"] = ("Open an archive", "Mở tệp nén"),
                ["HomeOpenHint"] = ("View and extract ZIP, RAR, 7Z, TAR and more", "Xem và giải nén ZIP, RAR, 7Z, TAR và nhiều định dạng khác"),
                ["HomeDrop"] = ("Or drag files here", "Hoặc kéo thả tệp vào đây"),

                // Archive viewer
                ["ColName"] = ("Name", "Tên"),
                ["ColSize"] = ("Size", "Kích thước"),
                ["ColPacked"] = ("Packed", "Sau khi nén"),
                ["ColModified"] = ("Modified", "Ngày sửa"),
                ["Up"] = ("Up one level", "Lên một cấp"),
                ["Solid"] = ("Solid", "Solid"),
                ["Encrypted"] = ("Password protected", "Có mật khẩu"),
                ["StatusItems"] = ("Items: {0}, total {1}", "{0} mục, {1}"),
                ["StatusSelected"] = ("Selected: {0} of {1}, total {2}", "Đã chọn {0} trong {1} mục, {2}"),
                ["ExtractSelected"] = ("Extract selected…", "Giải nén mục đã chọn…"),
                ["OpenItem"] = ("Open", "Mở"),

                // Operations
                ["Ready"] = ("Ready", "Sẵn sàng"),
                ["Opening"] = ("Opening archive…", "Đang mở tệp nén…"),
                ["Extracting"] = ("Extracting…", "Đang giải nén…"),
                ["Compressing"] = ("Compressing…", "Đang nén…"),
                ["Testing"] = ("Testing archive…", "Đang kiểm tra tệp nén…"),
                ["Cancel"] = ("Cancel", "Hủy"),
                ["Cancelled"] = ("Cancelled", "Đã hủy"),

                ["ExtractDone"] = ("Files extracted: {0} ({1})", "Đã giải nén {0} tệp, {1}"),
                ["ExtractSkipped"] = ("Existing files skipped: {0}", "Đã bỏ qua {0} tệp đã tồn tại"),
                ["CompressDone"] = ("Files compressed: {0}. Size {1} to {2} ({3}% of original)",
                                    "Đã nén {0} tệp: {1} còn {2} ({3}% kích thước gốc)"),
                ["TestDone"] = ("No errors found. Files tested: {0} ({1})", "Không có lỗi trong {0} tệp ({1})"),
                ["TestDoneTitle"] = ("Test complete", "Kiểm tra hoàn tất"),

                ["BlockedTitle"] = ("Some items were blocked", "Một số mục đã bị chặn"),
                ["BlockedText"] = ("These items were not extracted because they are links, or their paths point outside the destination folder. This can be a sign of a malicious archive:",
                                   "Các mục sau không được giải nén vì là liên kết, hoặc đường dẫn trỏ ra ngoài thư mục đích. Đây có thể là dấu hiệu của tệp nén độc hại:"),
                ["FailedTitle"] = ("Some files were not added", "Một số tệp chưa được thêm"),
                ["FailedText"] = ("The archive was created, but these files could not be read. They may be open in another program:",
                                  "Tệp nén đã được tạo, nhưng không đọc được các tệp sau. Có thể chúng đang được mở trong chương trình khác:"),
                ["ErrorTitle"] = ("Something went wrong", "Đã xảy ra lỗi"),

                ["ErrCorrupt"] = ("This file is damaged, incomplete, or not a supported archive.", "Tệp này bị hỏng, không đầy đủ, hoặc không phải định dạng được hỗ trợ."),
                ["ErrAccess"] = ("ZipRar does not have permission to use this location. Choose another folder and try again.",
                                 "ZipRar không có quyền truy cập vị trí này. Hãy chọn thư mục khác rồi thử lại."),
                ["ErrIo"] = ("A file could not be read or written.", "Không thể đọc hoặc ghi tệp."),
                ["ErrMissing"] = ("The file no longer exists:", "Tệp không còn tồn tại:"),

                // Password dialog
                ["PasswordTitle"] = ("Password required", "Cần mật khẩu"),
                ["PasswordPrompt"] = ("Enter the password for this archive:", "Nhập mật khẩu của tệp nén này:"),
                ["PasswordWrong"] = ("That password did not work, or the data is damaged. Try again:",
                                     "Mật khẩu không đúng hoặc dữ liệu bị hỏng. Hãy thử lại:"),
                ["ShowPassword"] = ("Show password", "Hiện mật khẩu"),

                // Compress dialog
                ["CompressTitle"] = ("Compress", "Nén tệp"),
                ["CompressItems"] = ("Items selected: {0}", "Đã chọn {0} mục"),
                ["SaveAs"] = ("Save as", "Lưu thành"),
                ["Browse"] = ("Browse…", "Chọn…"),
                ["Format"] = ("Format", "Định dạng"),
                ["Level"] = ("Compression level", "Mức nén"),
                ["LevelStore"] = ("Store (no compression)", "Lưu trữ (không nén)"),
                ["LevelFast"] = ("Fast", "Nhanh"),
                ["LevelNormal"] = ("Normal", "Thường"),
                ["LevelMaximum"] = ("Maximum", "Tối đa"),
                ["Password"] = ("Password (optional)", "Mật khẩu (không bắt buộc)"),
                ["PasswordConfirm"] = ("Confirm password", "Nhập lại mật khẩu"),
                ["PasswordMismatch"] = ("The passwords do not match.", "Hai mật khẩu không khớp."),
                ["PasswordAccentHint"] = ("7-Zip cannot open ZIP files that use accented passwords. WinRAR and ZipRar can. Use unaccented letters if the recipient has 7-Zip.",
                                          "7-Zip không mở được tệp ZIP đặt mật khẩu có dấu, còn WinRAR và ZipRar thì mở được. Hãy dùng mật khẩu không dấu nếu người nhận dùng 7-Zip."),
                ["ZipOnlyHint"] = ("Compression level and password are available for ZIP only.",
                                   "Mức nén và mật khẩu chỉ dùng được với định dạng ZIP."),
                ["RarNote"] = ("RAR is a proprietary format, so ZipRar can extract .rar files but cannot create them.",
                               "RAR là định dạng độc quyền nên ZipRar giải nén được tệp .rar nhưng không tạo được."),
                ["OverwriteTitle"] = ("Replace file?", "Thay thế tệp?"),
                ["OverwriteText"] = ("This file already exists. Do you want to replace it?", "Tệp này đã tồn tại. Bạn có muốn thay thế không?"),
                ["Replace"] = ("Replace", "Thay thế"),

                // File dialogs
                ["AddFilesTitle"] = ("Choose files to compress", "Chọn tệp cần nén"),
                ["OpenArchiveTitle"] = ("Open archive", "Mở tệp nén"),
                ["ArchiveFilter"] = ("Archives", "Tệp nén"),
                ["AllFiles"] = ("All files", "Tất cả tệp"),

                // Extract dialog
                ["ExtractTitle"] = ("Extract", "Giải nén"),
                ["ExtractTo"] = ("Extract to", "Giải nén vào"),
                ["IfExists"] = ("If a file already exists", "Nếu tệp đã tồn tại"),
                ["ModeRename"] = ("Keep both", "Giữ cả hai"),
                ["ModeOverwrite"] = ("Replace", "Thay thế"),
                ["ModeSkip"] = ("Skip", "Bỏ qua"),
                ["OpenAfter"] = ("Open the folder when finished", "Mở thư mục khi hoàn tất"),

                // Settings
                ["Language"] = ("Language", "Ngôn ngữ"),
                ["Explorer"] = ("Windows Explorer", "Windows Explorer"),
                ["ExplorerToggle"] = ("Show ZipRar in the right-click menu", "Hiện ZipRar trong menu chuột phải"),
                ["ExplorerHint"] = ("On Windows 11, ZipRar is under Show more options. Your default apps stay as they are.",
                                    "Trên Windows 11, ZipRar nằm trong mục Show more options. Ứng dụng mặc định của bạn không bị thay đổi."),
                ["AddZip"] = ("Add to ZIP", "Thêm vào tệp ZIP"),
                ["Add7z"] = ("Add to 7Z", "Thêm vào tệp 7Z"),
                ["ExtractHere"] = ("Extract here", "Giải nén tại đây"),
                ["ExtractFolder"] = ("Extract to folder", "Giải nén vào thư mục"),

                // Updates
                ["Updates"] = ("Updates", "Cập nhật"),
                ["AutoUpdate"] = ("Keep ZipRar up to date automatically", "Tự động cập nhật ZipRar"),
                ["AutoUpdateHint"] = ("New versions download in the background and install when you close ZipRar. Each one is checked against a digital signature first.",
                                      "Phiên bản mới được tải ngầm và cài khi bạn đóng ZipRar. Mỗi bản đều được kiểm tra chữ ký số trước khi cài."),
                ["CheckNow"] = ("Check now", "Kiểm tra ngay"),
                ["Checking"] = ("Checking…", "Đang kiểm tra…"),
                ["UpToDate"] = ("You have the latest version ({0}).", "Bạn đang dùng phiên bản mới nhất ({0})."),
                ["UpdateCheckFailed"] = ("Could not check for updates. Try again later.", "Không kiểm tra được bản cập nhật. Hãy thử lại sau."),
                ["UpdateAvailable"] = ("Version {0} is available.", "Đã có phiên bản {0}."),
                ["UpdateReady"] = ("Version {0} is ready. It will install when you close ZipRar.",
                                   "Phiên bản {0} đã sẵn sàng và sẽ được cài khi bạn đóng ZipRar."),
                ["UpdateNow"] = ("Restart and update", "Khởi động lại và cập nhật"),
                ["UpdateDownload"] = ("Download", "Tải về"),
                ["UpdateLater"] = ("Later", "Để sau"),

                // About
                ["AboutTitle"] = ("About ZipRar", "Giới thiệu ZipRar"),
                ["Version"] = ("Version {0}", "Phiên bản {0}"),
                ["Author"] = ("Author", "Tác giả"),
                ["Website"] = ("Website", "Trang web"),
                ["License"] = ("License", "Giấy phép"),
                ["FreeForever"] = ("ZipRar is completely free.", "ZipRar là phần mềm hoàn toàn miễn phí."),
                ["OpenSource"] = ("Open source components", "Thành phần mã nguồn mở"),
                ["OK"] = ("OK", "Đồng ý")
            };
    }
}
