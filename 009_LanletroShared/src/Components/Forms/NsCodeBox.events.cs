using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Lanletro.Shared.Components.Forms;

public partial class NsCodeBox<TCode>
{
    private string _buffer = "";
    private TCode _seed;
    private bool _seeded = false;
    private bool _touched = false;

    // handoff。Value が前回取り込んだ値 (_seed) と等しい間は _buffer を保持し、
    // 異なる値が渡されたときだけ _buffer を Value の文字列で上書きする。
    protected override void OnParametersSet()
    {
        // _seeded forces the first pass to copy Value into _buffer, even when Value equals
        // default(TCode).
        if (_seeded && EqualityComparer<TCode>.Default.Equals(Value, _seed))
        {
            return;
        }

        // Any Value that differs from the last one taken in replaces the draft, discarding unsaved
        // typing.
        _buffer = Value.Value;
        _seed = Value;
        _seeded = true;
        // After a handoff, the draft no longer counts as edited.
        _touched = false;
    }

    // キー入力ごとにドラフトを更新して OnInput を発火するのみ。
    // 規範形への正規化と Value / ValueChanged の確定は CommitAsync の責任。
    private async Task OnBufferChanged(string input)
    {
        _buffer = input;
        _touched = true;
        await OnInput.InvokeAsync();
    }

    // 内部 KeyDown 捕獲。Enter で確定を兼ね、利用側の OnKeyDown へ透過する。
    private async Task OnInnerKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Enter")
        {
            await CommitAsync();
        }

        // Every key is forwarded. For Enter, this happens only after the commit.
        await OnKeyDown.InvokeAsync(e);
    }

    // 確定。編集されたドラフトを TCode.FromInput で規範形に正規化して表示し直し、
    // 値が変わったときだけ Value / ValueChanged に反映する。
    private async Task CommitAsync()
    {
        if (!_touched)
        {
            return;
        }

        _touched = false;
        var committed = TCode.FromInput(_buffer);
        _buffer = committed.Value;
        if (EqualityComparer<TCode>.Default.Equals(committed, Value))
        {
            return;
        }

        Value = committed;
        // _seed follows the committed value, so the parent's echo of it keeps the draft.
        _seed = committed;
        await ValueChanged.InvokeAsync(committed);
    }

    private async Task OnInnerBlurred()
    {
        await CommitAsync();
        // The caller sees OnBlurred only after the commit has finished.
        await OnBlurred.InvokeAsync();
    }
}
