// Input helpers of the NsTextBox family: focus queries (NsTextBoxFocus), text filtering and byte
// limits and the IME reading (NsTextBoxInterop), number filtering and IME hook (NsNumberFocus, NsNumberInterop), and the
// date mask (NsDateInterop). Filters run in the capture phase on the wrapper, so Blazor's input
// handler already reads the filtered value.
(function () {
    'use strict';

    const call = (ref, method) => ref.invokeMethodAsync(method).catch(() => { });
    const isText = t => t && (t.tagName === 'INPUT' || t.tagName === 'TEXTAREA');
    // Full-width ASCII (digits, letters, hyphen…) to half-width.
    const toHalf = s => s.replace(/[\uFF01-\uFF5E]/g, c => String.fromCharCode(c.charCodeAt(0) - 0xFEE0)).replace(/[ー―‐]/g, '-');
    // Bytes as the back end counts them: half-width characters 1, everything else 2.
    const byteLen = ch => { const c = ch.codePointAt(0); return c <= 0x7E || (c >= 0xFF61 && c <= 0xFF9F) ? 1 : 2; };

    function setValue(input, value, caretShift) {
        const caret = Math.max(0, (input.selectionStart || 0) + caretShift);
        input.value = value;
        try { input.setSelectionRange(caret, caret); } catch { /* not a text input */ }
    }

    /**
     * Runs filter(input, event) on each input event inside wrapper, except while an IME is
     * composing; when the composition ends the filter runs and the input is reported again.
     */
    function hookInput(wrapper, key, filter) {
        if (wrapper[key]) return;
        wrapper[key] = true;
        wrapper.addEventListener('input', e => {
            if (!e.isComposing && isText(e.target)) filter(e.target, e);
        }, true);
        wrapper.addEventListener('compositionend', e => {
            if (!isText(e.target)) return;
            filter(e.target, e);
            e.target.dispatchEvent(new Event('input', { bubbles: true }));
        }, true);
    }

    window.NsTextBoxFocus = {
        isFocusedWithin(el) { return !!el && el.contains(document.activeElement); },
        activeIsInput() {
            const a = document.activeElement;
            return !!a && (a.matches('input, textarea, select') || a.isContentEditable);
        }
    };

    window.NsTextBoxInterop = {
        /**
         * Filters the text box inside wrapper: maxBytes (0 = no limit), digitsOnly, allowPattern (a
         * regular expression each character must match), normalize (full-width digits and hyphens
         * to half-width) and hankakuOnly (half-width characters only).
         */
        attach(wrapper, maxBytes, digitsOnly, allowPattern, normalize, hankakuOnly) {
            if (!wrapper) return;
            wrapper.__nsTextOpts = { maxBytes, digitsOnly, allow: allowPattern ? new RegExp(allowPattern) : null, normalize, hankakuOnly };
            hookInput(wrapper, '__nsTextHooked', input => {
                const o = wrapper.__nsTextOpts;
                const old = input.value;
                let chars = Array.from(o.normalize ? toHalf(old) : old);
                if (o.digitsOnly) chars = chars.filter(c => c >= '0' && c <= '9');
                if (o.allow) chars = chars.filter(c => o.allow.test(c));
                if (o.hankakuOnly) chars = chars.filter(c => byteLen(c) === 1);
                if (o.maxBytes > 0) {
                    let n = 0;
                    chars = chars.filter(c => (n += byteLen(c)) <= o.maxBytes);
                }
                const v = chars.join('');
                if (v !== old) setValue(input, v, v.length - old.length);
            });
        },
        /**
         * Reports the reading of each IME composition in wrapper: the last all-kana text before the
         * conversion, sent to ref.OnKanaComposed when the composition ends.
         */
        watchKana(wrapper, ref) {
            if (!wrapper) return;
            wrapper.__nsKanaRef = ref;
            if (wrapper.__nsKanaHooked) return;
            wrapper.__nsKanaHooked = true;
            let reading = '';
            wrapper.addEventListener('compositionstart', () => { reading = ''; }, true);
            wrapper.addEventListener('compositionupdate', e => {
                if (/^[\u3041-\u3096\u30A1-\u30FA\u30FC]+$/.test(e.data || '')) reading = e.data;
            }, true);
            wrapper.addEventListener('compositionend', () => {
                if (reading) wrapper.__nsKanaRef.invokeMethodAsync('OnKanaComposed', reading).catch(() => { });
                reading = '';
            }, true);
        }
    };

    window.NsNumberFocus = {
        /** Calls ApplyImeOnFocus each time the input inside el gets the focus. */
        initImeOff(el, ref) {
            if (!el) return;
            el.__nsImeRef = ref;
            if (el.__nsImeHooked) return;
            el.__nsImeHooked = true;
            el.addEventListener('focusin', () => call(el.__nsImeRef, 'ApplyImeOnFocus'));
        },
        selectAll(el) {
            const input = el && el.querySelector('input');
            // After the click that focused it, or the mouse-up would drop the selection.
            if (input) setTimeout(() => input.select(), 0);
        }
    };

    window.NsNumberInterop = {
        /**
         * Keeps only what the number box accepts: digits, one leading minus (allowMinus), one
         * decimal point (decimalAllowed), commas (grouping). An entry past integerDigits,
         * decimalPlaces or maxValue is refused and the previous text stays.
         */
        attachInputFilter(el, options) {
            if (!el) return;
            el.__nsNumOpts = options || {};
            if (!el.__nsNumHooked) el.addEventListener('focusin', e => { if (isText(e.target)) e.target.__nsPrev = e.target.value; });
            hookInput(el, '__nsNumHooked', input => {
                const o = el.__nsNumOpts;
                const old = input.value;
                let v = toHalf(old).replace(o.grouping ? /[^0-9.,-]/g : /[^0-9.-]/g, '');
                v = (o.allowMinus && v.startsWith('-') ? '-' : '') + v.replace(/-/g, '');
                const dot = v.indexOf('.');
                if (dot >= 0) v = o.decimalAllowed ? v.slice(0, dot + 1) + v.slice(dot + 1).replace(/\./g, '') : v.replace(/\./g, '');
                const [intPart, decPart = ''] = v.replace('-', '').replace(/,/g, '').split('.');
                const value = parseFloat(v.replace(/,/g, ''));
                const tooLong = (o.integerDigits > 0 && intPart.length > o.integerDigits)
                    || (o.decimalPlaces > 0 && decPart.length > o.decimalPlaces)
                    || (o.maxValue != null && value > o.maxValue);
                if (tooLong) v = input.__nsPrev ?? '';
                if (v !== old) setValue(input, v, v.length - old.length);
                input.__nsPrev = v;
            });
        }
    };

    // ---- date mask ----
    const ERAS = { m: '明治', t: '大正', s: '昭和', h: '平成', r: '令和' };
    const WESTERN = { YearMonthDay: '____/__/__', YearMonth: '____/__', Year: '____' };
    const JAPANESE = { YearMonthDay: '__年__月__日', YearMonth: '__年__月', Year: '__年' };

    /** Fits the digits of text into the mask; returns the text and the caret after the last digit. */
    function formatDate(text, japanese, precision, dropDigitAt) {
        const template = (japanese ? JAPANESE : WESTERN)[precision] || (japanese ? JAPANESE : WESTERN).YearMonthDay;
        let digits = toHalf(text).replace(/\D/g, '');
        if (dropDigitAt >= 0) digits = digits.slice(0, dropDigitAt) + digits.slice(dropDigitAt + 1);
        digits = digits.slice(0, (template.match(/_/g) || []).length);
        let era = '';
        if (japanese) {
            const named = text.match(/明治|大正|昭和|平成|令和/);
            const letter = text.replace(/明治|大正|昭和|平成|令和/g, '').match(/[mtshrMTSHR]/);
            era = letter ? ERAS[letter[0].toLowerCase()] : named ? named[0] : '';
            if (!era && digits) era = '令和';
        }
        if (!digits && !era) return { text: '', caret: 0 };
        let i = 0, caret = era.length, body = '';
        for (const ch of template) {
            if (ch === '_' && i < digits.length) { body += digits[i++]; caret = era.length + body.length; }
            else body += ch;
        }
        return { text: era + body, caret };
    }

    function maskInput(wrapper) {
        return wrapper && wrapper.querySelector('input');
    }

    window.NsDateInterop = {
        /** Date mask on the text box in wrapper (western yyyy/MM/dd or era + yy年MM月dd日, by precision). */
        initMask(wrapper, text, isJapanese, precision, selectAllOnFocus, ref) {
            if (!wrapper) return;
            wrapper.__nsDate = { japanese: isJapanese, precision, prev: text || '' };
            wrapper.addEventListener('focusin', () => {
                call(ref, 'ApplyImeOnFocus');
                const input = maskInput(wrapper);
                if (selectAllOnFocus && input) setTimeout(() => input.select(), 0);
            });
            hookInput(wrapper, '__nsDateHooked', (input, e) => {
                const s = wrapper.__nsDate;
                let r = formatDate(input.value, s.japanese, s.precision, -1);
                // Deleting a separator removes nothing by itself: take the digit before it instead.
                if (e.inputType && e.inputType.startsWith('delete') && r.text === s.prev) {
                    const before = toHalf(input.value.slice(0, input.selectionStart || 0)).replace(/\D/g, '').length;
                    r = formatDate(input.value, s.japanese, s.precision, before - 1);
                }
                input.value = r.text;
                try { input.setSelectionRange(r.caret, r.caret); } catch { /* not focused */ }
                s.prev = r.text;
            });
        },
        /** Takes over the text and mode set by the component (era toggle, value from the picker). */
        syncMask(wrapper, text, isJapanese, precision) {
            if (!wrapper) return;
            const s = wrapper.__nsDate || (wrapper.__nsDate = {});
            Object.assign(s, { japanese: isJapanese, precision, prev: text || '' });
            const input = maskInput(wrapper);
            if (input && input.value !== (text || '')) input.value = text || '';
        },
        setCheckboxTabIndex(el, tabIndex) {
            if (el) el.querySelectorAll('input, button').forEach(x => { x.tabIndex = tabIndex; });
        },
        /** Takes the mask's adornment button and the hidden picker's controls out of the Tab order. */
        suppressTabStops(maskWrapper, pickerAnchor) {
            if (maskWrapper) maskWrapper.querySelectorAll('button').forEach(b => { b.tabIndex = -1; });
            if (pickerAnchor) pickerAnchor.querySelectorAll('input, button, [tabindex]').forEach(b => { b.tabIndex = -1; });
        },
        applyScale(scale) {
            document.documentElement.style.setProperty('--ns-scale', String(scale));
        }
    };
})();
