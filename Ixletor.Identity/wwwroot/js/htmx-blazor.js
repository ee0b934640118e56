// htmx beside Blazor: content that Blazor's enhanced navigation patches into the page is processed by htmx again.
Blazor.addEventListener('enhancedload', () => htmx.process(document.body));
