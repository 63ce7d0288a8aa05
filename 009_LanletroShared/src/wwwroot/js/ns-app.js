// App shell helpers: nsApp (scale, app bar height), nsNavKeyHook (Back / Forward / F5 keys),
// nsModal (backdrop clicks), nsMessageBox (arrow keys between buttons), NsBlade (section
// scroll-spy), sidebarResize (sidebar menu area) and menuLayoutHelper (menu measurements).
(function () {
    'use strict';

    const qs = sel => (sel ? document.querySelector(sel) : null);
    // A callback into a component that is already gone fails; nothing is left to notify then.
    const call = (ref, method, ...args) => ref.invokeMethodAsync(method, ...args).catch(() => { });

    // ---- nsApp ----
    let appBarObserver = null;
    function writeAppBarHeight() {
        const bar = qs('.ns-appbar');
        if (!bar) return;
        const h = bar.getBoundingClientRect().height + 'px';
        document.documentElement.style.setProperty('--mud-appbar-height', h);
        document.documentElement.style.setProperty('--ns-appbar-height', h);
    }

    window.nsApp = {
        /** Sets the root font size (1rem = 16px at scale 1) that every rem length follows. */
        setScale(scale) {
            const html = document.documentElement;
            html.setAttribute('data-scale', String(scale));
            html.style.fontSize = (16 * (Number(scale) || 1)) + 'px';
        },
        /** Keeps --mud-appbar-height equal to the measured height of the app bar. */
        observeAppBarHeight() {
            const bar = qs('.ns-appbar');
            if (appBarObserver || !bar) { writeAppBarHeight(); return; }
            appBarObserver = new ResizeObserver(writeAppBarHeight);
            appBarObserver.observe(bar);
        },
        refreshAppBarHeight() {
            if (!appBarObserver) nsApp.observeAppBarHeight(); else writeAppBarHeight();
        }
    };

    // ---- nsNavKeyHook ----
    let navHandler = null, useStaticBridge = true, navInstalled = false;
    function onNavKey(e) {
        let key = null;
        if (e.altKey && !e.ctrlKey && e.key === 'ArrowLeft') key = 'Back';
        else if (e.altKey && !e.ctrlKey && e.key === 'ArrowRight') key = 'Forward';
        else if (e.key === 'F5') key = 'F5';
        if (!key) return;
        // The WebView's own history and reload stay off: the app decides what the key does.
        e.preventDefault();
        if (navHandler) call(navHandler, 'OnNavKey', key);
        else if (useStaticBridge) DotNet.invokeMethodAsync('Lanletro.Menu.Wpf', 'OnNavKey', key).catch(() => { });
    }

    window.nsNavKeyHook = {
        /** useStaticBridge false (sub-windows): keys go only to a handler set by setNavHandler. */
        install(staticBridge) {
            useStaticBridge = staticBridge !== false;
            if (navInstalled) return;
            navInstalled = true;
            window.addEventListener('keydown', onNavKey, true);
        },
        setNavHandler(ref) { navHandler = ref; },
        clearNavHandler() { navHandler = null; }
    };

    // ---- nsModal ----
    const backdropRefs = [];
    document.addEventListener('click', e => {
        const overlay = e.target.closest && e.target.closest('.mud-overlay');
        const container = overlay && overlay.closest('.mud-dialog-container');
        const entry = container && backdropRefs.filter(b => b.container === container).pop();
        if (entry) call(entry.ref, 'OnBackdropClickedFromJs');
    }, true);

    window.nsModal = {
        interceptBackdrop(ref) {
            const containers = document.querySelectorAll('.mud-dialog-container');
            backdropRefs.push({ ref, container: containers[containers.length - 1] || null });
        },
        /** Removes the interceptor of the most recently opened modal. */
        removeBackdropInterceptor() { backdropRefs.pop(); }
    };

    // ---- nsMessageBox ----
    const msgButton = el => (el && (el.matches('button') ? el : el.querySelector('button'))) || el;

    window.nsMessageBox = {
        /** ← / → move the focus between the buttons of message box instanceId. */
        initArrowNav(instanceId) {
            const prefix = 'ns-msgbox-' + instanceId + '-';
            const handler = e => {
                const buttons = Array.from(document.querySelectorAll('[id^="' + prefix + '"]')).map(msgButton);
                if (!buttons.length) { document.removeEventListener('keydown', handler); return; }
                if (e.key !== 'ArrowLeft' && e.key !== 'ArrowRight') return;
                const i = buttons.findIndex(b => b.contains(e.target));
                if (i < 0) return;
                e.preventDefault();
                const next = buttons[(i + (e.key === 'ArrowLeft' ? -1 : 1) + buttons.length) % buttons.length];
                next.focus();
            };
            document.addEventListener('keydown', handler);
        },
        focusButton(buttonId) {
            const b = msgButton(document.getElementById(buttonId));
            if (b) b.focus();
        }
    };

    // ---- NsBlade section scroll-spy ----
    const spies = new Map();

    window.NsBlade = {
        /** Reports the key (data-section) of the section at the top of the scroll container. */
        initSectionSpy(scrollSel, ref) {
            NsBlade.disposeSectionSpy(scrollSel);
            const box = qs(scrollSel);
            if (!box) return;
            let last = null, frame = 0;
            const update = () => {
                frame = 0;
                const sections = Array.from(box.querySelectorAll('[data-section]'));
                if (!sections.length) return;
                const top = box.getBoundingClientRect().top + 8;
                let active = sections[0];
                if (box.scrollTop + box.clientHeight >= box.scrollHeight - 2) active = sections[sections.length - 1];
                else sections.forEach(s => { if (s.getBoundingClientRect().top <= top) active = s; });
                const key = active.getAttribute('data-section');
                if (key !== last) { last = key; call(ref, 'OnActiveSection', key); }
            };
            const onScroll = () => { if (!frame) frame = requestAnimationFrame(update); };
            box.addEventListener('scroll', onScroll);
            spies.set(scrollSel, { box, onScroll });
            update();
        },
        disposeSectionSpy(scrollSel) {
            const spy = spies.get(scrollSel);
            if (spy) spy.box.removeEventListener('scroll', spy.onScroll);
            spies.delete(scrollSel);
        },
        scrollIntoView(el) {
            if (el && el.scrollIntoView) el.scrollIntoView({ block: 'start' });
        }
    };

    // ---- sidebarResize ----
    let sidebarObserver = null;

    window.sidebarResize = {
        /** Reports the menu area height and the height of one domain button as they change. */
        observe(ref, menuArea) {
            sidebarResize.dispose();
            if (!menuArea) return;
            sidebarObserver = new ResizeObserver(() => {
                const item = menuArea.querySelector('.domain-btn');
                let itemHeight = 0;
                if (item) {
                    const cs = getComputedStyle(item);
                    itemHeight = item.getBoundingClientRect().height + parseFloat(cs.marginTop) + parseFloat(cs.marginBottom);
                }
                call(ref, 'OnMenuAreaResized', menuArea.clientHeight, itemHeight);
            });
            sidebarObserver.observe(menuArea);
        },
        dispose() {
            if (sidebarObserver) sidebarObserver.disconnect();
            sidebarObserver = null;
        }
    };

    // ---- menuLayoutHelper ----
    const naturalWidth = el => {
        const old = el.style.width;
        el.style.width = 'max-content';
        const w = el.getBoundingClientRect().width;
        el.style.width = old;
        return w;
    };

    window.menuLayoutHelper = {
        /** Calls OnContainerResized(width) whenever the element's width changes. */
        observeResize(el, ref) {
            if (!el || el.__nsResize) return;
            let lastWidth = -1;
            el.__nsResize = new ResizeObserver(() => {
                if (!el.isConnected) { el.__nsResize.disconnect(); return; }
                const w = Math.floor(el.clientWidth);
                if (w === lastWidth) return;
                lastWidth = w;
                ref.invokeMethodAsync('OnContainerResized', w).catch(() => el.__nsResize.disconnect());
            });
            el.__nsResize.observe(el);
        },
        getContainerWidth(el) { return el ? Math.floor(el.clientWidth) : 0; },
        /** Height and width of each category block in the hidden measure area. */
        getCategoryBlockMeasurements(el) {
            return el ? Array.from(el.children).map(c => ({ height: Math.ceil(c.offsetHeight), width: c.getBoundingClientRect().width })) : [];
        },
        getCategoryBlockWidths(el) {
            return el ? Array.from(el.children).map(c => c.getBoundingClientRect().width) : [];
        },
        /** Widest natural width of the menu items in a category block, in px. */
        getMaxMenuItemWidth(el) {
            if (!el) return 0;
            return Math.ceil(Array.from(el.querySelectorAll('.ns-menu-item')).reduce((m, i) => Math.max(m, naturalWidth(i)), 0));
        },
        /** Shifts a pop-up so that it stays inside the window. */
        fitPopover(el) {
            if (!el || !el.isConnected) return;
            el.style.translate = '';
            const r = el.getBoundingClientRect(), m = 4;
            let dx = 0, dy = 0;
            if (r.right > innerWidth - m) dx = innerWidth - m - r.right;
            if (r.left + dx < m) dx = m - r.left;
            if (r.bottom > innerHeight - m) dy = innerHeight - m - r.bottom;
            if (r.top + dy < m) dy = m - r.top;
            if (dx || dy) el.style.translate = dx + 'px ' + dy + 'px';
        }
    };
})();
