CREATE TABLE IF NOT EXISTS cloud_report_subscriptions (
	project_id text NOT NULL,
	email text NOT NULL,
	email_type text NOT NULL CHECK (email_type IN ('Daily', 'Weekly')),
	PRIMARY KEY (project_id, email, email_type)
);

CREATE TABLE IF NOT EXISTS email_queue (
	id serial PRIMARY KEY,
	project_id text NOT NULL,
	email text NOT NULL,
	email_type text NOT NULL,
	queued_at timestamptz NOT NULL DEFAULT now()
);
