namespace Library
{
    /// <summary>ライブラリーのクラスの基底クラス。</summary>
    public class Base
    {
    }
}
