using System;

namespace Garlatix
{
	/// <summary>
	/// ダイアログが閉じられるときの挙動を表します。
	/// </summary>
	public enum DialogClosingMode
	{
		/// <summary>
		/// Hide して戻る
		/// </summary>
		Hide,
		/// <summary>
		/// Close して戻る
		/// </summary>
		Close,
	}

	/// <summary>
	/// WindowシステムメニューからWindowsボックスのコントロールを削除します。
	/// </summary>
	[Flags]
	public enum ControlBoxes
	{
		/// <summary>
		/// No control boxes are removed.
		/// </summary>
		None = 0x00,
		/// <summary>
		/// タイトルバーから最大化ボタンを削除します。
		/// </summary>
		Maximize = 0x01,
		/// <summary>
		/// タイトルバーから最小化ボタンを削除します。
		/// </summary>
		Minimize = 0x02,
		/// <summary>
		/// タイトルバーから制御メニューを削除します。
		/// </summary>
		Control = 0x04,
		/// <summary>
		/// タイトルバーからアイコンを削除します。
		/// </summary>
		Icon = 0x08,
		/// <summary>
		/// Windowをリサイズ可能にします。
		/// </summary>
		Resize = 0x10,
		/// <summary>
		/// すべて。
		/// </summary>
		All = Maximize | Minimize | Control | Icon | Resize,
	}
}
