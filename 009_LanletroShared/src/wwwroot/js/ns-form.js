// nsForm: keyboard behaviour of forms (Enter navigation, blur validation, window keys), focus
// helpers, and the pending-dialog flag that holds the window keys back while a dialog opens.
(function () {
    'use strict';

    const FOCUSABLE = 'input:not([type=hidden]), textarea, select, button, a[href], [tabindex], [contenteditable="true"]';
    const SKIP = '.ns-enter-nav-skip, .ns-enter-nav-skip-container';

    function isUsable(el) {
        if (el.disabled || el.tabIndex < 0 || el.closest('[inert]')) return false;
        if (el.readOnly && !el.closest('.mud-select')) return false;
        return el.getClientRects().length > 0 && getComputedStyle(el).visibility !== 'hidden';
    }

    /** Focus points of Enter navigation inside root, in document order. */
    function navPoints(root) {
        return Array.from(root.querySelectorAll(FOCUSABLE)).filter(el => isUsable(el) && !el.closest(SKIP));
    }

    function firstUsable(root, selector) {
        const all = Array.from(root.querySelectorAll(selector));
        return all.find(isUsable) || all[0] || null;
    }

    function focusEl(el, preventScroll) {
        if (el) el.focus({ preventScroll: !!preventScroll });
        return el;
    }

    function isComposing(e) {
        return e.isComposing || e.keyCode === 229;
    }

    // ---- Enter navigation ----
    function onEnterNav(e) {
        if (e.key !== 'Enter' || e.defaultPrevented || isComposing(e) || e.ctrlKey || e.metaKey) return;
        const t = e.target;
        if (t.tagName === 'TEXTAREA' && e.altKey) {
            // Alt+Enter is the line break inside a multi-line box (plain Enter moves on).
            e.preventDefault();
            t.setRangeText('\n', t.selectionStart, t.selectionEnd, 'end');
            t.dispatchEvent(new Event('input', { bubbles: true }));
            return;
        }
        if (e.altKey || t.tagName === 'BUTTON' || t.tagName === 'A') return;
        if (!e.shiftKey && t.closest('.ns-enter-nav-boundary')) return;
        if (e.shiftKey && t.closest('.ns-enter-nav-boundary-back')) return;
        const points = navPoints(e.currentTarget);
        let i = points.indexOf(t);
        if (i < 0) {
            // The target is inside a composite control: start from the first point after it.
            let j = points.findIndex(p => t.compareDocumentPosition(p) & Node.DOCUMENT_POSITION_FOLLOWING);
            if (j < 0) j = points.length;
            i = e.shiftKey ? j : j - 1;
        }
        const next = points[e.shiftKey ? i - 1 : i + 1];
        e.preventDefault();
        focusEl(next);
    }

    // ---- window keys ----
    const windowRoots = [];
    let dialogPending = false;

    function clickIn(root, selector) {
        const el = Array.from(root.querySelectorAll(selector)).find(b => !b.disabled);
        if (el) el.click();
        return !!el;
    }

    function onWindowKey(e) {
        if (dialogPending || e.defaultPrevented || isComposing(e)) return;
        const root = windowRoots.filter(r => r.isConnected).pop();
        if (!root) return;
        // A dialog opened above this root without its own window keys (a message box) owns the keys.
        const dialogs = document.querySelectorAll('.mud-dialog-container');
        if (dialogs.length && !dialogs[dialogs.length - 1].contains(root)) return;
        const t = e.target;
        const nothingFocused = t === document.body || t === document.documentElement || t === root;
        if (!root.contains(t) && !nothingFocused) return;
        let done = false;
        if (e.key === 'Escape' && !e.ctrlKey && !e.altKey) done = clickIn(root, '.ns-enter-nav-cancel');
        else if (e.key === 'Delete' && e.ctrlKey) done = clickIn(root, '.ns-enter-nav-clear');
        else if (e.key === 'Enter' && nothingFocused && !e.ctrlKey && !e.altKey && !e.shiftKey)
            done = clickIn(root, '.ns-enter-nav-submit') || clickIn(root, '.ns-enter-nav-cancel');
        if (done) e.preventDefault();
    }
    document.addEventListener('keydown', onWindowKey);

    window.nsForm = {
        initEnterNav(root) {
            if (!root || root.__nsEnterNav) return;
            root.__nsEnterNav = onEnterNav;
            root.addEventListener('keydown', onEnterNav);
        },
        disposeEnterNav(root) {
            if (!root || !root.__nsEnterNav) return;
            root.removeEventListener('keydown', root.__nsEnterNav);
            delete root.__nsEnterNav;
        },

        initBlurValidate(root, dotNetRef) {
            if (!root) return;
            nsForm.disposeBlurValidate(root);
            root.__nsBlur = e => {
                const field = e.target.closest && e.target.closest('[data-ns-field]');
                if (!field || !root.contains(field)) return;
                // Moving between the inputs of one field is not a blur of that field.
                if (e.relatedTarget && field.contains(e.relatedTarget)) return;
                dotNetRef.invokeMethodAsync('OnFieldBlurred', field.getAttribute('data-ns-field'));
            };
            root.addEventListener('blur', root.__nsBlur, true);
        },
        disposeBlurValidate(root) {
            if (!root || !root.__nsBlur) return;
            root.removeEventListener('blur', root.__nsBlur, true);
            delete root.__nsBlur;
        },

        initWindowKeys(root) {
            if (root && !windowRoots.includes(root)) windowRoots.push(root);
        },
        disposeWindowKeys(root) {
            const i = windowRoots.indexOf(root);
            if (i >= 0) windowRoots.splice(i, 1);
        },

        /** Focuses the first match of selector in root (the first navigation point without one). */
        focusFirst(root, selector, preventScroll) {
            if (!root) return;
            focusEl(selector ? firstUsable(root, selector) : navPoints(root)[0], preventScroll);
        },
        focusLast(root, selector) {
            if (!root) return;
            const list = selector ? Array.from(root.querySelectorAll(selector)).filter(isUsable) : navPoints(root);
            focusEl(list[list.length - 1]);
        },
        /** Focuses the first match and puts the caret after its text. */
        focusEnd(root, selector) {
            const el = root && focusEl(firstUsable(root, selector));
            if (el && typeof el.value === 'string' && el.setSelectionRange) {
                try { el.setSelectionRange(el.value.length, el.value.length); } catch { /* not a text input */ }
            }
        },
        /** Focuses the navigation point that follows the element matched by selector. */
        focusNavAfterSelector(root, selector) {
            const anchor = root && root.querySelector(selector);
            if (!anchor) return;
            const next = navPoints(root).find(p => !anchor.contains(p)
                && (anchor.compareDocumentPosition(p) & Node.DOCUMENT_POSITION_FOLLOWING));
            focusEl(next || anchor.querySelector(FOCUSABLE) || anchor);
        },

        pendDialog() { dialogPending = true; },
        releaseDialog() { dialogPending = false; }
    };
})();
