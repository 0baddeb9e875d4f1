// Quill editors of the activity dialog. "@" opens the list of values (block results, parameters)
// the component supplies; a chosen value is inserted as its tag ({{activity id.Result}} or
// {{Name}}), which the workflow engine replaces when it runs, in a mention that keeps data-id.
const editors = new WeakMap();
let tagBlotRegistered = false;

function registerTagBlot() {
    if (tagBlotRegistered) return;
    const Mention = Quill.import('blots/mention');
    class TagBlot extends Mention {
        static create(data) {
            const node = super.create(data);
            node.textContent = data.value;
            return node;
        }
    }
    TagBlot.blotName = 'mention';
    Quill.register(TagBlot, true);
    tagBlotRegistered = true;
}

function toMention(item) {
    if (item.guidResult) {
        const id = item.guidResult.activityId;
        const name = item.guidResult.qualifiedTitle.shortName;
        return { id, value: `{{${id}.${name}}}`, title: item.guidResult.qualifiedTitle.fullName || name };
    }
    const entry = item.idResult || item.guidTitleResult;
    return entry ? { id: String(entry.id), value: `{{${entry.title}}}`, title: entry.title } : null;
}

export function createQuill(element, toolbar, readOnly, placeholder, theme, formats, debugLevel, syntax, pasteOnlyPlainText, dotNetRef) {
    registerTagBlot();
    Quill.debug(debugLevel);
    const options = {
        modules: {
            toolbar: toolbar,
            mention: {
                mentionDenotationChars: ['@'],
                dataAttributes: ['id', 'value'],
                source: async (searchTerm, render) => {
                    const items = await dotNetRef.invokeMethodAsync('OnQuillItemsRequested', searchTerm);
                    render(items.map(toMention).filter(m => m));
                },
                renderItem: item => item.title
            }
        },
        placeholder: placeholder,
        readOnly: readOnly,
        theme: theme
    };
    if (formats) options.formats = [...formats, 'mention'];
    if (syntax && window.hljs) options.modules.syntax = true;

    const quill = new Quill(element, options);
    if (pasteOnlyPlainText) {
        quill.clipboard.addMatcher(Node.ELEMENT_NODE, (node, delta) =>
            new (Quill.import('delta'))().insert(node.innerText || node.textContent || ''));
    }
    quill.on('text-change', (delta, oldDelta, source) => {
        if (source === 'user') dotNetRef.invokeMethodAsync('OnQuillContentChanged');
    });
    editors.set(element, quill);
}

export function getQuillText(element) {
    return editors.get(element).getText();
}

export function getQuillHTML(element) {
    return editors.get(element).root.innerHTML;
}

export function getQuillEncodedHTML(element) {
    return new TextEncoder().encode(editors.get(element).root.innerHTML);
}

export function getQuillContent(element) {
    return JSON.stringify(editors.get(element).getContents());
}

export function loadQuillContent(element, content) {
    editors.get(element).setContents(JSON.parse(content), 'api');
}

export function loadQuillHTMLContent(element, html) {
    const quill = editors.get(element);
    quill.setContents(quill.clipboard.convert(html), 'api');
}

export function insertQuillText(element, text) {
    const quill = editors.get(element);
    const at = quill.getSelection(true)?.index ?? quill.getLength();
    quill.insertText(at, text, 'user');
}

export function enableQuillEditor(element, mode) {
    editors.get(element).enable(mode);
}
