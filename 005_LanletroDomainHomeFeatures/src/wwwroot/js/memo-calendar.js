// memoCalendar: the memo month calendar (FullCalendar day grid) drawn into #fc-container, with the
// memo filters applied; memoFilterPanel: reports which filter names are cut off by the ellipsis.
(function () {
    'use strict';

    const call = (ref, method, ...args) => ref && ref.invokeMethodAsync(method, ...args).catch(() => { });

    let calendar = null, dotNetRef = null, items = [];
    const hidden = new Set();

    function toEvent(item) {
        return {
            title: item.title,
            start: item.start,
            end: item.end,
            allDay: true,
            backgroundColor: item.color,
            borderColor: item.color,
            extendedProps: { memoId: item.memoId, filterKey: item.filterKey, category: item.category }
        };
    }

    function draw() {
        if (!calendar) return;
        calendar.removeAllEventSources();
        calendar.addEventSource(items.filter(i => !hidden.has(i.filterKey)).map(toEvent));
    }

    window.memoCalendar = {
        init(containerId, ref) {
            memoCalendar.destroy();
            const el = document.getElementById(containerId);
            if (!el) return;
            dotNetRef = ref;
            calendar = new FullCalendar.Calendar(el, {
                initialView: 'dayGridMonth',
                headerToolbar: false,
                height: '100%',
                dayMaxEvents: true,
                dayHeaderContent: arg => '日月火水木金土'[arg.dow],
                dayCellContent: arg => arg.date.getDate() + '日',
                moreLinkContent: arg => '+' + arg.num + '件',
                // The month between the page's own arrows (#memo-month-label), on every view change.
                datesSet: info => {
                    const label = document.getElementById('memo-month-label');
                    const d = info.view.currentStart;
                    if (label) label.textContent = d.getFullYear() + '年' + (d.getMonth() + 1) + '月';
                },
                dateClick: info => call(dotNetRef, 'OnDateClicked', info.dateStr),
                eventClick: info => {
                    info.jsEvent.preventDefault();
                    call(dotNetRef, 'HideEventTooltip');
                    call(dotNetRef, 'OnEventClicked', info.event.extendedProps.memoId, info.event.startStr);
                },
                // In the "+more" pop-up, a title cut off by the ellipsis is shown whole in a tooltip.
                eventMouseEnter: info => {
                    const el = info.el;
                    const title = el.querySelector('.fc-event-title') || el;
                    if (!el.closest('.fc-popover') || title.scrollWidth <= title.clientWidth) return;
                    const r = el.getBoundingClientRect();
                    call(dotNetRef, 'ShowEventTooltip', info.event.title, r.top - 8, r.left, r.width);
                },
                eventMouseLeave: () => call(dotNetRef, 'HideEventTooltip')
            });
            calendar.render();
        },
        /** items: {memoId, title, start, end, color, category, filterKey}; filters: {filterKey, visible}. */
        setEvents(newItems, filters) {
            items = newItems || [];
            hidden.clear();
            (filters || []).forEach(f => { if (!f.visible) hidden.add(f.filterKey); });
            draw();
        },
        toggleFilter(filterKey, visible) {
            if (visible) hidden.delete(filterKey); else hidden.add(filterKey);
            draw();
        },
        prev() { if (calendar) calendar.prev(); },
        next() { if (calendar) calendar.next(); },
        today() { if (calendar) calendar.today(); },
        destroy() {
            if (calendar) calendar.destroy();
            calendar = null;
            dotNetRef = null;
        }
    };

    // ---- memoFilterPanel ----
    let panelObservers = null;

    function measure(ref, state) {
        const states = {};
        document.querySelectorAll('.memo-filter-item[data-filter-key]').forEach(item => {
            const texts = item.querySelectorAll('.memo-filter-name, .mud-typography');
            states[item.getAttribute('data-filter-key')] = Array.from(texts).some(t => t.scrollWidth > t.clientWidth);
        });
        const json = JSON.stringify(states);
        if (json !== state.last) {
            state.last = json;
            call(ref, 'UpdateTruncationStates', states);
        }
    }

    window.memoFilterPanel = {
        /** Calls UpdateTruncationStates({filterKey: truncated}) whenever the filter list changes. */
        init(ref) {
            memoFilterPanel.dispose();
            const state = { last: null, frame: 0 };
            const schedule = () => { if (!state.frame) state.frame = requestAnimationFrame(() => { state.frame = 0; measure(ref, state); }); };
            const mutation = new MutationObserver(schedule);
            mutation.observe(document.body, { childList: true, subtree: true });
            const resize = new ResizeObserver(schedule);
            resize.observe(document.body);
            panelObservers = [mutation, resize];
            schedule();
        },
        dispose() {
            (panelObservers || []).forEach(o => o.disconnect());
            panelObservers = null;
        }
    };
})();
