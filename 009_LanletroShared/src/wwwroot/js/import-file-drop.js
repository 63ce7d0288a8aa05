// ES module: a file dropped on the import start screen's drop zone is read and handed to .NET as
// OnFileDropped(fileName, base64Content).

export function init(dropzone, dotNetRef) {
    if (!dropzone) return;
    dispose(dropzone);
    dropzone.__importDrop = e => {
        const file = e.dataTransfer && e.dataTransfer.files[0];
        if (!file) return;
        e.preventDefault();
        const reader = new FileReader();
        reader.onload = () => {
            const url = String(reader.result);
            dotNetRef.invokeMethodAsync('OnFileDropped', file.name, url.slice(url.indexOf(',') + 1));
        };
        reader.readAsDataURL(file);
    };
    dropzone.addEventListener('drop', dropzone.__importDrop);
}

export function dispose(dropzone) {
    if (!dropzone || !dropzone.__importDrop) return;
    dropzone.removeEventListener('drop', dropzone.__importDrop);
    delete dropzone.__importDrop;
}
