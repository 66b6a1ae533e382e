/*
 * The two kinds of uploaded file: an audio message and a chat file.
 */
namespace Gem.Core
{
  public enum UploadedFileType
  {
    AudioMessage,
    ChatMessaging
  }
}
