// The image processing options panel (_ImageProcessingOptions): each option of ImageProcessingOptions
// has its field, named after it (Grayscale: "grayscaleChBox", BinarizeSizeX: "binarizeSizeXInput");
// the forms send the options as their JSON.
class ImageProcessingOptions {
    static fields() {
        return [...document.querySelectorAll('#transformOptions input[id$="ChBox"], #transformOptions input[type=number][id$="Input"]')];
    }

    static nameOf(field) {
        const name = field.id.replace(/(ChBox|Input)$/, '');
        return name.charAt(0).toUpperCase() + name.slice(1);
    }

    // The JSON of the options as the fields show them.
    toJson() {
        return JSON.stringify(Object.fromEntries(ImageProcessingOptions.fields()
            .map(f => [ImageProcessingOptions.nameOf(f), f.type === 'checkbox' ? f.checked : Number(f.value)])));
    }

    // Shows the options of the JSON in the fields; a slider follows its field.
    fill(json) {
        const options = json ? JSON.parse(json) : {};
        ImageProcessingOptions.fields().forEach(f => {
            const value = options[ImageProcessingOptions.nameOf(f)];
            if (value === undefined) {
                return;
            }
            if (f.type === 'checkbox') {
                f.checked = value;
            } else {
                f.value = value;
                f.dispatchEvent(new Event('input'));
            }
        });
    }

    // Puts the fields of a group back to the values of the panel's markup.
    resetToDefault(containerId) {
        document.querySelectorAll(`#${containerId} input`).forEach(i => i.value = i.defaultValue);
    }
}
